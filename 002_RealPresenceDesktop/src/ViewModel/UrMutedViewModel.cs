/*
 * View model that forwards the user's you-are-muted preferences to a UrMutedEngine, exposes lazily
 * created commands for the prompt, and lets callers subscribe to the engine's muted-status event.
 * UpdateUrMutedCheck caches the last pair of flags it pushed, so the engine is called only on the
 * first update or when a flag changes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.ViewModel
{
  public class UrMutedViewModel : ViewModelBase
  {
    UrMutedEngine _engine = ServiceEngineFactory.Instance().GetUrMutedEngine();
    ICommand _ignorePrompt;
    ICommand _disablePrompt;

    bool _areadySetStatus = false;
    bool _lastEnableUrMuted = false;
    bool _lastEnableUrMuted_FaceDetect = false;

    public UrMutedViewModel()
    {
    }

    /// <summary>
    /// Gets the command to ignore prompt you are muted
    /// when mic turned on.
    /// </summary>
    /// <value>The ignore prompt.</value>
    public ICommand IgnorePrompt
    {
      get
      {
        // Created on first access and then reused, so every read of the property returns the same
        // command instance.
        if (_ignorePrompt == null)
        {
          _ignorePrompt = new RelayCommand(OnIgnorePrompt);
        }

        return _ignorePrompt;
      }
    }

    /// <summary>
    /// Gets the disable prompt.
    /// </summary>
    /// <value>The disable prompt.</value>
    public ICommand DisablePrompt
    {
      get
      {
        if (_disablePrompt == null)
        {
          _disablePrompt = new RelayCommand(OnDisablePrompt);
        }

        return _disablePrompt;
      }
    }

    /// <summary>
    /// Update the UrMuted settings from preferences
    /// </summary>
    public void UpdateUrMutedCheck()
    {
      string urMutedSetting = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.ENABLE_YOUAREMUTED);
      // Boolean.Parse accepts only true or false, ignoring case and surrounding whitespace. Any
      // other text throws FormatException and null throws ArgumentNullException, before any cached
      // state changes.
      bool isEnableUrMuted = Boolean.Parse(urMutedSetting);

      string faceDectSetting = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.ENABLE_YOUAREMUTED_FACEDETECT);
      bool isEnableUrMuted_FaceDetect = Boolean.Parse(faceDectSetting);

      // Example: after pushing (true, false), a later call that reads (true, false) returns here,
      // while a call that reads (true, true) pushes both flags again.
      if (_areadySetStatus
        && _lastEnableUrMuted == isEnableUrMuted
        && _lastEnableUrMuted_FaceDetect == isEnableUrMuted_FaceDetect)
        return;

      _areadySetStatus = true;
      _lastEnableUrMuted = isEnableUrMuted;
      _lastEnableUrMuted_FaceDetect = isEnableUrMuted_FaceDetect;

      _engine.EnableYouAreMutedCheck(isEnableUrMuted);
      _engine.EnableYouAreMutedFaceDetect(isEnableUrMuted_FaceDetect);
    }

    public void registerUrMutedStatusCallBack(EventHandler<YouAreMutedChangedEventArgs> processUrMuted)
    {
      // Removing first makes registration idempotent: registering the same handler twice leaves a
      // single subscription.
      _engine.YouAreMutedStatusChanged -= processUrMuted;
      _engine.YouAreMutedStatusChanged += processUrMuted;
    }

    #region private help method.(Command Method)

    private void OnIgnorePrompt(object param)
    {
      _engine.IgnoreUrMutedInCurrentMute(true);
    }

    private void OnDisablePrompt(object param)
    {
    }
    #endregion
  }
}
