/*
 * Settings sent to the client for a video identification session: instruction and step lists,
 * supported languages and an optional forced recording file type. Each step is a localizable
 * message that can carry optional time bounds.
 */
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.VideoIdentification;

public class VideoIdentificationSessionSettingsModel
{
    public List<VideoIdentificationSessionStepModel> Instructions { get; set; }
    public List<VideoIdentificationSessionStepModel> Steps { get; set; }
    public List<string> Languages { get; set; }
    public string ForceRecordingFileType { get; set; }
}

/// <summary>
/// Extends the dynamic localized message with nullable minimum and maximum durations. Either bound
/// may be left null.
/// </summary>
public class VideoIdentificationSessionStepModel : Classes.DynamicI18nMessage
{
    public TimeSpan? MinTime { get; set; }
    public TimeSpan? MaxTime { get; set; }
}
