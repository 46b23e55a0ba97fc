using ModHelper.Interfaces;
using ModHelperUnity.Data;
using ModHelperUnity.Interfaces;
using ModHelperUnity.UtilityGUI;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using EventsIO.Interfaces;
using System.Linq;
using System.Text.RegularExpressions;

namespace ModHelperUnity {
  /// <summary>
  /// Unity solution. An abstract class for displaying various messages on the screen
  /// </summary>
  public abstract class TypedNotifyBase : MonoBehaviour, IComponentTypedNotify {
    /// <summary>
    /// Set once by Dispose(bool) so a second call does nothing.
    /// </summary>
    private bool isDisposed;
    /// <summary>
    /// Head of the queue is the message on screen; it is dequeued only after its hide stage ends
    /// or when it is stopped, so a new message never starts while one is showing.
    /// </summary>
    private Queue<TypedNotifyMessage> messages; // queue of messages

    /// <summary>
    /// Keyed by notify type; filled by LoadResources, one texture per parameter entry.
    /// </summary>
    protected Dictionary<string, Texture2D> messageTextures = new Dictionary<string, Texture2D>(); // image textures

    // Status
    private bool isInitiated; // has the controller started
    /// <summary>
    /// Set by FinishHideAnimation and read by Update, which then dequeues the message and resets
    /// this flag.
    /// </summary>
    private bool isMessageProcessed; // has the processing taken place

    // Operation
    private float delayAfterNotify; // delay after a message

    /// <summary>
    /// The three stage flags are checked in order by Update: show animation, visible, hide
    /// animation. Each Start/Finish method clears the next flag in the chain.
    /// </summary>
    private bool isShowAnimationStageFinished; // is the show animation stage completed?
    private bool isShowMessageStageFinished; // is the stage where there is no animation shown?
    private bool isHideAnimationStageFinished; // is the hide animation stage completed?

    // Settings
    public TypedNotifySettings Settings { get; protected set; }

    /// <summary>
    /// Null when nothing is showing; Update picks the next message only while this is null.
    /// </summary>
    protected TypedNotifyMessage CurrentMessage { get; private set; }
    /// <summary>
    /// Replaced each time a message is picked, so OnGUI and the fade timing use the settings of the
    /// message on screen.
    /// </summary>
    protected TypedNotifyParameters CurrentNotifyParameters { get; private set; }

    // Tools
    protected int logLimit;
    /// <summary>
    /// May be null; every log call goes through the null-conditional operator, so logging is then
    /// skipped.
    /// </summary>
    protected ModHelper.Interfaces.ILogger logger;

    // Main

    protected virtual void Log(string msg) {
      logger?.Log("TypedNotifyBase: " + msg);
    }

    /// <summary>
    /// Writes at most logLimit lines, then goes quiet. Used in Update so a repeating per-frame
    /// error cannot flood the log.
    /// </summary>
    protected virtual void LimitedLog(string msg) {
      if (logLimit > 0) {
        logger?.Log(msg);
        logLimit--;
      }
    }

    /// <summary>
    /// Get the texture for the specified message type
    /// </summary>
    /// <param name="type">Type of message</param>
    /// <returns>Texture</returns>
    protected virtual Texture2D GetMessageTexture(string type) {
      // An unknown type gets a fresh blank 2x2 texture on every call instead of throwing.
      return messageTextures.ContainsKey(type) ? messageTextures[type] : new Texture2D(2, 2);
    }

    /// <summary>
    /// Load view settings from file
    /// </summary>
    /// <param name="settingsFileName">Path to file</param>
    protected void LoadFadeSettings(string settingsFileName = "notify_settings.data") {
      // A missing or unreadable file is only logged; defaults are used below.
      try {
        var path = Path.Combine(ModHelper.UtilitySettings.BaseFolder, settingsFileName);
        Settings = ModHelper.UtilityJson.Generate(logger).FromFile<TypedNotifySettings>(path);
      } catch (Exception e) {
        Log($"LoadFadeSettings error: {e}");
      }

      // Settings is never left null after this, so later code reads Settings without a null check.
      if (Settings == null) {
        Settings = new TypedNotifySettings();
      }
    }

    /// <summary>
    /// Download image
    /// </summary>
    /// <param name="imageFileName">Image name</param>
    /// <returns>Texture</returns>
    protected Texture2D LoadImage(string imageFileName) {
      // A failed load is logged and yields a blank 2x2 texture, so one bad image does not stop the
      // other types from loading.
      try {
        var texture = UtilityUI.LoadImage(imageFileName);
        Log($"LoadImage {imageFileName}: width {texture.width}, height {texture.height}");
        return texture;
      } catch (Exception e) {
        Log($"LoadImage {imageFileName} error: {e}");
        return new Texture2D(2, 2);
      }
    }

    /// <summary>
    /// Initialize resources
    /// </summary>
    protected void LoadResources() {
      Log("LoadResources");

      LoadFadeSettings();
      // Destroys the textures from any earlier load before the dictionary entries are replaced.
      ClearMessageTextures();

      if (Settings.notifyParameters != null) {
        foreach (var param in Settings.notifyParameters) {
          Log(param.ToString());
          // A later entry with the same type overwrites the texture of an earlier one.
          messageTextures[param.type] = LoadImage(param.imageFileName);
        }
      }
    }

    /// <summary>
    /// Controller initialization
    /// </summary>
    /// <param name="logger">Logger</param>
    public virtual void PostInit(ModHelper.Interfaces.ILogger logger = null) {
      // The logger is replaced on every call, even after initialization.
      this.logger = logger;

      // The queue and resources are set up only on the first call; later calls change only the
      // logger.
      if (!isInitiated) {
        try {
          messages = new Queue<TypedNotifyMessage>();

          CurrentMessage = null;
          CurrentNotifyParameters = new TypedNotifyParameters();

          logLimit = 10;

          // Set before LoadResources, so the component counts as initialized even if resource
          // loading throws.
          isInitiated = true;

          LoadResources();
        } catch (Exception e) {
          Log($"PostInit error: {e}");
        }
      }

      Log("post init completed");
    }

    /// <summary>
    /// Custom template handling
    /// </summary>
    /// <param name="message">User message</param>
    /// <returns>Message</returns>
    protected virtual string ProcessCustomTemplates(string message, IEventsData eventData, ITranslation translation) {
      try {
        // Lazy match: each %template_...% placeholder is replaced separately, e.g. "%template_a%
        // %template_b%" gives two lookups, not one.
        return Regex.Replace(message, "%template_.+?%", (Match s) => {
          return translation.GetTrans(s.Value, eventData.Lang);
        });
      } catch (Exception e) {
        Log($"ProcessCustomTemplates error: {e}");
        // On any failure the message is returned with its placeholders left as they were.
        return message;
      }
    }

    /// <summary>
    /// Message generation
    /// </summary>
    /// <param name="eventData">Event data</param>
    /// <param name="translation">Broadcast type transfer method</param>
    /// <returns>Message</returns>
    protected virtual string GenerateMessage(IEventsData eventData, ITranslation translation) {
      // get setting options
      TypedNotifyParameters notifyParameters = GetTypedNotifyParameters(eventData);

      // transfer in type
      var eventMsg = translation.GetTrans(eventData.EventID, eventData.Lang);

      // Colour tags wrap the user name and event text before template processing.
      var msg = notifyParameters.messageTemplate
        .Replace("%name%", UtilityUI.GetColoredText(eventData.Username, notifyParameters.nicknameTextColor))
        .Replace("%message%", UtilityUI.GetColoredText(eventMsg, notifyParameters.messageTextColor))
        ;

      // Upper-casing runs last, so translated templates are upper-cased too. Colour tags such as
      // "<color=#ffffffff>" also become upper case.
      return ProcessCustomTemplates(msg, eventData, translation).ToUpperInvariant();
    }

    /// <summary>
    /// Get the settings for the specified broadcast type
    /// </summary>
    /// <param name="type">Type</param>
    /// <returns>Settings</returns>
    protected virtual TypedNotifyParameters GetTypedNotifyParameters(string type) {
      // Lookup by type name: first exact match wins, otherwise the first entry is the fallback.
      var setsArray = Settings.notifyParameters;

      // With no configured types, a default parameter object is returned. It is not stored in
      // Settings.
      if (setsArray == null || setsArray.Length == 0) {
        Log("warning, notify types empty (use default)");
        return new TypedNotifyParameters();
      }

      foreach (var s in setsArray) {
        if (s.type == type) {
          return s;
        }
      }

      // An unknown type falls back to the first configured entry.
      return setsArray[0];
    }

    /// <summary>
    /// Get the settings for the specified broadcast type
    /// </summary>
    /// <param name="eventData">Event data</param>
    /// <returns>Settings</returns>
    protected virtual TypedNotifyParameters GetTypedNotifyParameters(IEventsData eventData) {
      // Lookup by event ID: the first entry whose events list contains the ID wins. Entries
      // without events are skipped.
      var setsArray = Settings.notifyParameters;

      if (setsArray == null || setsArray.Length == 0) {
        Log("warning, notify types empty (use default)");
        return new TypedNotifyParameters();
      }

      foreach (var s in setsArray) {
        // For a group of events
        if (s.events?.Contains(eventData.EventID) == true) {
          return s;
        }
      }

      // An event not listed anywhere uses the first configured entry.
      return setsArray[0];
    }

    /// <summary>
    /// Add a message to the queue
    /// </summary>
    /// <param name="eventData">Event data</param>
    /// <param name="translation">Broadcast type transfer method</param>
    public virtual void AddNotifyToQueue(IEventsData eventData, ITranslation translation) {
      // Null inputs are only logged; the calls below still run with them.
      if (eventData == null) {
        Log("warning, eventData is null");
      }

      if (translation == null) {
        Log("warning, translation is null");
      }

      var sets = GetTypedNotifyParameters(eventData);
      var message = GenerateMessage(eventData, translation);

      // The durations are copied into the message, which then counts them down.
      AddNotifyToQueue(new TypedNotifyMessage(message, sets.type, sets.showMessageDuration, sets.showFadeAnimationDuration, sets.hideFadeAnimationDuration));
    }

    /// <summary>
    /// Add a message to the queue
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="type">Type of message</param>
    public virtual void AddNotifyToQueue(string message, string type) {
      var sets = GetTypedNotifyParameters(type);

      AddNotifyToQueue(new TypedNotifyMessage(message, type, sets.showMessageDuration, sets.showFadeAnimationDuration, sets.hideFadeAnimationDuration));
    }

    /// <summary>
    /// Add a message to the queue
    /// </summary>
    /// <param name="notifyMessage">Message</param>
    public virtual void AddNotifyToQueue(TypedNotifyMessage notifyMessage) {
      // Messages added before PostInit are dropped, because the queue does not exist yet.
      if (!isInitiated) {
        Log("error, attempt to use the manager before init completed");
        return;
      }

      if (notifyMessage == null) {
        Log("error, message is null");
        return;
      }

      messages.Enqueue(notifyMessage);
      Log("add new notify message: " + notifyMessage.message);
    }

    /// <summary>
    /// Clear message queue
    /// </summary>
    public virtual void ClearNotifyQueue() {
      // The queue is null before PostInit.
      if (!isInitiated) return;

      messages.Clear();
      // The message on screen is the queue head: it stays, so Update dequeues it when it ends.
      if (CurrentMessage != null) messages.Enqueue(CurrentMessage);
    }

    /// <summary>
    /// Stop showing notification
    /// </summary>
    public virtual void StopCurrentNotify() {
      // All stage flags are set to finished, isMessageProcessed is cleared and the message on
      // screen leaves the queue, so the next Update picks the message after it.
      if (CurrentMessage != null) messages.Dequeue();
      CurrentMessage = null;

      isShowAnimationStageFinished = true;
      isShowMessageStageFinished = true;
      isHideAnimationStageFinished = true;
      isMessageProcessed = false;
    }

    // LifeCycle Methods

    protected virtual void Update() {
      // Errors are caught per frame so one failure does not stop later frames; they are logged
      // through LimitedLog.
      try {
        if (!isInitiated) {
          return;
        }

        if (CurrentMessage == null) {
          // delay before message
          if (delayAfterNotify > 0) {
            delayAfterNotify -= Time.deltaTime;
            return;
          }

          if (messages.Count <= 0) {
            return;
          }

          // Peek, not Dequeue: the message stays queued until its hide stage completes.
          CurrentMessage = messages.Peek();
          CurrentNotifyParameters = GetTypedNotifyParameters(CurrentMessage.messageType);
          // The delay set here is waited out after this message finishes, before the next one
          // starts.
          delayAfterNotify = CurrentNotifyParameters.delayAfterNotify;

          // Returns here, so the first stage update runs on the next frame.
          StartShowAnimation();
          return;
        }

        // stage of the announcement animation
        if (!isShowAnimationStageFinished) {
          UpdateProcessShowAnimation();
        }
        // intermediate stage, where there is no animation
        else if (!isShowMessageStageFinished) {
          UpdateProcessNoAnimationStage();
        }
        // hide animation stage
        else if (!isHideAnimationStageFinished) {
          UpdateProcessHideAnimation();
        }

        // complete processing of a specific message
        if (isMessageProcessed) {
          messages.Dequeue();
          CurrentMessage = null;

          isMessageProcessed = false;
        }
      } catch (Exception e) {
        LimitedLog($"error, {e}");
      }
    }

    // Animation: Stages

    /// <summary>
    /// Processing the stage of the appearance of the message
    /// </summary>
    protected virtual void UpdateProcessShowAnimation() {
      // Counts down the copy in the message, not the parameters. A zero or negative duration ends
      // the stage on the first update.
      if (CurrentMessage.showFadeAnimationDuration > 0) {
        CurrentMessage.showFadeAnimationDuration -= Time.deltaTime;
        return;
      }

      FinishShowAnimation();
    }

    /// <summary>
    /// Processing the stage when the message is visible
    /// </summary>
    protected virtual void UpdateProcessNoAnimationStage() {
      // Counts down the visible time; when it reaches zero the hide stage begins.
      if (CurrentMessage.showMessageDuration > 0) {
        CurrentMessage.showMessageDuration -= Time.deltaTime;
        return;
      }

      StartHideAnimation();
    }

    /// <summary>
    /// Processing of the hide message stage
    /// </summary>
    protected virtual void UpdateProcessHideAnimation() {
      // When the hide countdown ends, FinishHideAnimation marks the message for removal.
      if (CurrentMessage.hideFadeAnimationDuration > 0) {
        CurrentMessage.hideFadeAnimationDuration -= Time.deltaTime;
        return;
      }

      FinishHideAnimation();
    }

    protected virtual void Start() {
    }

    protected virtual void Awake() {
    }

    protected virtual void OnGUI() {
    }

    // Animation: Start/Finish

    /// <summary>
    /// Begin displaying the message
    /// </summary>
    protected virtual void StartShowAnimation() {
      isShowAnimationStageFinished = false;

      Log("start show animation");
    }

    /// <summary>
    /// Complete the display of the message
    /// </summary>
    protected virtual void FinishShowAnimation() {
      isShowAnimationStageFinished = true;
      isShowMessageStageFinished = false;

      Log("finish show animation");
    }

    /// <summary>
    /// Start displaying hidden message animation.
    /// </summary>
    protected virtual void StartHideAnimation() {
      isHideAnimationStageFinished = false;
      isShowMessageStageFinished = true;

      Log("start hide animation");
    }

    /// <summary>
    /// Complete display of hidden message animations.
    /// </summary>
    protected virtual void FinishHideAnimation() {
      isHideAnimationStageFinished = true;
      isMessageProcessed = true;

      Log("finish hide animation");
    }

    // Dispose Methods

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void ClearMessageTextures() {
      if (messageTextures != null) {
        foreach (var value in messageTextures.Values) {
          // Flags are set before Destroy, so the editor does not keep or save the texture.
          value.hideFlags = HideFlags.HideAndDontSave;
          Destroy(value);
        }
      }
    }

    protected virtual void Dispose(bool disposing) {
      if (isDisposed) return;

      // cleanup; textures are destroyed only from Dispose(), since Unity's Destroy may not run on
      // the finalizer thread
      if (disposing) ClearMessageTextures();
      // The dictionary is set to null; ClearMessageTextures and later users of the field must
      // handle null.
      messageTextures = null;

      isDisposed = true;
    }

    /// <summary>
    /// The finalizer passes false, so it leaves the textures alone.
    /// </summary>
    ~TypedNotifyBase() {
      Dispose(false);
    }
  }
}
