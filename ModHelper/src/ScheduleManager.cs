using System;
using System.Collections.Generic;
using System.Linq;

namespace ModHelper
{
    /// <summary>
    /// Runs periodicAction every period seconds (0: every update). Unless isInfiniteRepeates, it
    /// runs triggerTimes times and then ends.
    /// </summary>
    public class PeriodicTaskData
    {
        public string id;
        public float period;
        public Action periodicAction;
        public int triggerTimes;
        public bool isInfiniteRepeates = true;
    }

    /// <summary>
    /// Runs finishAction once, duration seconds after it is added.
    /// </summary>
    public class TimerTaskData
    {
        public string id;
        public float duration;
        public Action finishAction;
    }

    /// <summary>
    /// Periodic and timer tasks driven by OnUpdate. Ids are looked up separately for each kind;
    /// tasks with a null id are never found by id. Actions may add and remove tasks while they run.
    /// The bool of the add methods says whether the manager logs that task.
    /// </summary>
    public class ScheduleManager
    {
        protected class PeriodicTask
        {
            public PeriodicTaskData data;
            public float elapsed;
            public int triggersLeft;
            public bool isLogging;
        }

        protected class TimerTask
        {
            public TimerTaskData data;
            public float timeLeft;
            public bool isLogging;
        }

        protected readonly List<PeriodicTask> periodicTasks = new List<PeriodicTask>();
        protected readonly List<TimerTask> timerTasks = new List<TimerTask>();
        protected readonly Interfaces.ILogger logger;

        public ScheduleManager(Interfaces.ILogger logger)
        {
            this.logger = logger;
        }

        protected PeriodicTask FindPeriodic(string id)
        {
            return id == null ? null : periodicTasks.Find(t => t.data.id == id);
        }

        protected TimerTask FindTimer(string id)
        {
            return id == null ? null : timerTasks.Find(t => t.data.id == id);
        }

        protected void LogTask(bool isLogging, string message)
        {
            if (isLogging) logger?.Log($"{nameof(ScheduleManager)}: {message}");
        }

        /// <summary>
        /// Adds the task, replacing a periodic task running under the same id.
        /// </summary>
        public void NewPeriodicTask(PeriodicTaskData data, bool isLogging = true)
        {
            var old = FindPeriodic(data.id);
            if (old != null)
                periodicTasks.Remove(old);
            periodicTasks.Add(new PeriodicTask { data = data, triggersLeft = data.triggerTimes, isLogging = isLogging });
            LogTask(isLogging, $"new periodic task '{data.id}' period {data.period}");
        }

        /// <summary>
        /// Adds the task, or adds its triggerTimes to a periodic task running under the same id.
        /// </summary>
        public void AppendPeriodicTask(PeriodicTaskData data, bool isLogging = true)
        {
            var old = FindPeriodic(data.id);
            if (old == null)
            {
                NewPeriodicTask(data, isLogging);
                return;
            }
            old.triggersLeft += data.triggerTimes;
            LogTask(isLogging, $"periodic task '{data.id}' appended {data.triggerTimes} triggers");
        }

        /// <summary>
        /// Adds the timer, replacing (without running it) a timer under the same id.
        /// </summary>
        public void NewTimerTask(TimerTaskData data, bool isLogging = true)
        {
            var old = FindTimer(data.id);
            if (old != null)
                timerTasks.Remove(old);
            timerTasks.Add(new TimerTask { data = data, timeLeft = data.duration, isLogging = isLogging });
            LogTask(isLogging, $"new timer task '{data.id}' duration {data.duration}");
        }

        /// <summary>
        /// Adds the timer, or adds its duration to a timer running under the same id, which keeps
        /// its own finish action.
        /// </summary>
        public void AppendTimerTask(TimerTaskData data, bool isLogging = true)
        {
            var old = FindTimer(data.id);
            if (old == null)
            {
                NewTimerTask(data, isLogging);
                return;
            }
            old.timeLeft += data.duration;
            LogTask(isLogging, $"timer task '{data.id}' appended {data.duration}, left {old.timeLeft}");
        }

        public bool IsTaskExists(string id)
        {
            return FindPeriodic(id) != null || FindTimer(id) != null;
        }

        public void RemovePeriodicTask(string id)
        {
            var task = FindPeriodic(id);
            if (task == null)
                return;
            periodicTasks.Remove(task);
            LogTask(task.isLogging, $"periodic task '{id}' removed");
        }

        /// <summary>
        /// Ends the periodic task now. A periodic task has no finish action, so this stops it as
        /// RemovePeriodicTask does.
        /// </summary>
        public void FinishImmediatlyPeriodicTask(string id)
        {
            var task = FindPeriodic(id);
            if (task == null)
                return;
            periodicTasks.Remove(task);
            LogTask(task.isLogging, $"periodic task '{id}' finished");
        }

        /// <summary>
        /// Runs every pending timer's finish action now, then drops all tasks, including any the
        /// finish actions added.
        /// </summary>
        public void FinishAllImmediatly()
        {
            foreach (var timer in timerTasks.ToList())
            {
                if (!timerTasks.Remove(timer))
                    continue;
                RunAction(timer.data.finishAction, timer.data.id);
            }
            timerTasks.Clear();
            periodicTasks.Clear();
        }

        protected void RunAction(Action action, string id)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                logger?.Log($"{nameof(ScheduleManager)} task '{id}' error: {e}");
            }
        }

        public void OnUpdate(float dt)
        {
            // Copies are iterated: actions may add and remove tasks. A task removed by an earlier
            // action is skipped.
            foreach (var timer in timerTasks.ToList())
            {
                if (!timerTasks.Contains(timer))
                    continue;
                timer.timeLeft -= dt;
                if (timer.timeLeft > 0)
                    continue;
                // Removed before its action runs, so the action sees the id free.
                timerTasks.Remove(timer);
                LogTask(timer.isLogging, $"timer task '{timer.data.id}' finished");
                RunAction(timer.data.finishAction, timer.data.id);
            }

            foreach (var task in periodicTasks.ToList())
            {
                if (!periodicTasks.Contains(task))
                    continue;
                bool isInfinite = task.data.isInfiniteRepeates;
                if (!isInfinite && task.triggersLeft <= 0)
                {
                    periodicTasks.Remove(task);
                    continue;
                }
                task.elapsed += dt;
                if (task.elapsed < task.data.period)
                    continue;
                // At most one run an update; the time past the period is kept.
                task.elapsed = task.data.period > 0 ? task.elapsed % task.data.period : 0;
                if (!isInfinite && --task.triggersLeft <= 0)
                {
                    periodicTasks.Remove(task);
                    LogTask(task.isLogging, $"periodic task '{task.data.id}' triggers are used up");
                }
                RunAction(task.data.periodicAction, task.data.id);
            }
        }
    }
}
