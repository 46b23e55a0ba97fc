/*
 * Parses strings into enum and bool values and logs each failure through an optional logger. For
 * enums it first finds the storage type. Int- and sbyte-backed enums accept only a number that is
 * a defined member, and other enums are matched by member name, ignoring case. Each failure path
 * sets the out value to the supplied default and returns false.
 */
using EventsIO.Interfaces;
using System;
using System.Linq;

namespace ModHelper
{
    public class HelperParse : Interfaces.IParseManager
    {
        private readonly Interfaces.ILogger logger;

        public HelperParse(Interfaces.ILogger logger = null)
        {
            this.logger = logger;
        }

        /// <summary>
        /// An enum's only instance field is its hidden value field, so that field's type is the
        /// underlying type; a non-enum type comes back unchanged.
        /// </summary>
        public Type GetEnumUnderlyingType(Type type)
        {
            if (!type.IsEnum)
                return type;
            var fields = type.GetFields(System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance);
            if (fields == null || fields.Length < 1)
                return type;
            return fields[0].FieldType;
        }

        public bool TryParseEnum<TEnum>(string arg, out TEnum result, TEnum defaultValue = default(TEnum))
        {
            Type enumType = typeof(TEnum);
            try
            {
                Type underlyingType = GetEnumUnderlyingType(enumType);
                if (underlyingType == typeof(int))
                {
                    int ind;
                    // Only numeric text passes here: for an enum {A=0, B=1}, "1" gives B, "5"
                    // fails IsDefined, and "B" fails int.TryParse without any name lookup.
                    if (int.TryParse(arg, out ind) && Enum.IsDefined(enumType, ind))
                    {
                        result = (TEnum)Enum.ToObject(enumType, ind);
                        return true;
                    }
                    else
                    {
                        logger?.Log($"{nameof(TryParseEnum)} can't parse int from {arg} for enum {enumType.Name}");
                    }
                }
                else if (underlyingType == typeof(sbyte))
                {
                    sbyte ind;
                    // Enum.IsDefined requires a value of the underlying type, which is why this
                    // branch parses into sbyte rather than int.
                    if (sbyte.TryParse(arg, out ind) && Enum.IsDefined(enumType, ind))
                    {
                        result = (TEnum)Enum.ToObject(enumType, ind);
                        return true;
                    }
                    else
                    {
                        logger?.Log($"{nameof(TryParseEnum)} can't parse sbyte from {arg} for enum {enumType.Name}");
                    }
                }
                else
                { // let's try to get X from "X"
                    // Enums backed by byte, short, long and other types land here and accept names
                    // only, so "b" finds member B.
                    TEnum[] vals = (TEnum[])Enum.GetValues(enumType);
                    foreach (var e in vals)
                    {
                        if (Enum.GetName(enumType, e).Equals(arg, StringComparison.OrdinalIgnoreCase))
                        {
                            result = e;
                            return true;
                        }
                    }
                    logger?.Log($"{nameof(TryParseEnum)} can't find item by direct name {arg} for enum {enumType.Name}");
                }
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(TryParseEnum)} error happened when process {arg} for enum {enumType.Name}: {e}");
            }
            // Reached from every failed branch and from the catch.
            result = defaultValue;
            return false;
        }

        public bool TryParseBool(string arg, out bool result, bool defaultValue = false)
        {
            // bool.TryParse accepts "true" or "false" in any case. Otherwise any integer counts:
            // "2" and "-1" give true, and "0" gives false.
            if (bool.TryParse(arg, out result))
                return true;
            int ind;
            if (int.TryParse(arg, out ind))
            {
                result = ind != 0;
                return true;
            }
            logger?.Log($"{nameof(TryParseBool)} error happened when process {arg}. Can't parse value like 1/0/true/false.");
            result = defaultValue;
            return false;
        }
    }
}
