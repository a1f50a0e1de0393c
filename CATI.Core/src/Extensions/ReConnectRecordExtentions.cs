/*
 * Converts a stored CallBackRecord into a ReConnectRecord. When the callback's notes begin with
 * '{', they are parsed as a ReContact, most fields are taken from it, and the record is marked as
 * a complete interview. Otherwise, or when parsing fails, a new ReContact is built from the
 * callback's own fields and serialized into ServerJson. That record is marked as an incomplete
 * interview, to be retried at the callback time.
 */
using System;
using CATI.Core.Storage;
using CATI.Core.Models;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.NewtonSoft;

namespace CATI.Core.Extensions
{
    public static class ReConnectRecordExtentions
    {
        public static ReConnectRecord ConvertToReConnectRecord(this CallBackRecord cb)
        {
            // Set when the notes looked like JSON but failed to parse, so the fallback path can
            // drop those notes.
            bool error = false;
            // Only the first character decides whether parsing is tried.
            if (!string.IsNullOrEmpty(cb?.Notes) && cb.Notes[0] == '{' )
            {
                // could be reContactRecord json
                try
                {
                    // The raw notes are kept as ServerJson, while Notes takes the notes field
                    // inside the parsed object.
                    var existing = JsonSerializer.Deserialize<ReContact>(cb.Notes);
                    // ApproachedDateTimeUtc reuses the creation time, and no retry time is set on
                    // this path.
                    return new ReConnectRecord
                    {
                        Id = cb.Id,
                        EnumeratorId = existing.EnumeratorId,
                        CreatedDateTimeUtc = existing.CreatedDateUTC,
                        PollId = existing.PollId,
                        PollVersion = existing.PollVersion,
                        PollExpiresDateTimeUtc =  existing.ExpiresDateTimeUtc,
                        SurveyContextFilePath = cb.SurveyContextFilePath,
                        UserPollStateId = existing.UserPollStateId,
                        ApproachedDateTimeUtc = existing.CreatedDateUTC,
                        ReContactType = EReContactType.CompleteInterview,
                        RetryDateTimeUtc = null,
                        Address = existing.Address,
                        DialerSampleType = cb.DialerSampleType,
                        CountryCode = cb.CountryCode,
                        DialerValue = cb.DialerValue,
                        DialerInternationalValue = cb.DialerInternationalValue,
                        ClientLanguage = cb.ClientLanguage,
                        IsRecording = cb.IsRecording,
                        Notes = existing.Notes,
                        ServerJson = cb.Notes
                    };
                }
                catch(Newtonsoft.Json.JsonException ex)
                {
                    // Only Json.NET JsonException and its subclasses are caught here; any other
                    // exception propagates to the caller.
                    error = true;
                    GarmeRia.Core.Log.Warning("Exception while converting from a CallBackRecord to a ReConnectRecord", ex);
                }
            }

            // create new if no json
            var reContact = new ReContact();
            // properties in parent
            reContact.Id = Guid.NewGuid().ToString();
            // The fallback ReContact mirrors the callback. The callback's parent state id becomes
            // its UserPollStateId, its expiry is DateTime.MaxValue, and location, address and
            // activities stay null with Sequence set to 1.
            reContact.ReContactType = EReContactType.IncompleteInterview;
            reContact.EnumeratorId = cb.EnumeratorId;
            reContact.UserPollStateId = cb.ParentUserPollStateId;
            reContact.ParentUserPollStateId = null;
            reContact.DialerSampleType = cb.DialerSampleType.ToString();
            reContact.DialerValue = cb.DialerValue;
            reContact.DialerInternationalValue = cb.DialerInternationalValue;
            reContact.CountryCode = cb.CountryCode;
            reContact.ReContactDateTimeUtc = cb.CallbackDateTimeUtc;
            reContact.ExpiresDateTimeUtc = DateTime.MaxValue;
            reContact.PollId = cb.PollId;
            reContact.PollVersion = cb.PollVersion;
            //properties in self
            reContact.IsRecording = cb.IsRecording;
            reContact.Notes = cb.Notes;
            reContact.CreatedDateUTC = cb.CreatedDateUtc;
            reContact.Metadata = null;
            // properties in child
            reContact.Lng = null;
            reContact.Lat = null;
            reContact.Address = null;
            reContact.Sequence = 1;
            reContact.Activities = null;
            // When parsing failed, the JSON-looking notes are dropped from the record's Notes. The
            // serialized ReContact still carries them in its own Notes field, which was set above.
            string retryNotes = error ? null : cb.Notes; // get rid of the json if there was an error
            // On this path ServerJson holds this freshly built ReContact. On the earlier path it
            // holds the original notes.
            string retryJson = JsonSerializer.SerializeToString(reContact);
            return new ReConnectRecord
            {
                Id = cb.Id,
                EnumeratorId = cb.EnumeratorId,
                CreatedDateTimeUtc = cb.CreatedDateUtc,
                PollId = cb.PollId,
                PollVersion = cb.PollVersion,
                PollExpiresDateTimeUtc = cb.ExpiresDateTimeUtc,
                SurveyContextFilePath = cb.SurveyContextFilePath,
                UserPollStateId = cb.ParentUserPollStateId,
                ApproachedDateTimeUtc = cb.CreatedDateUtc,
                ReContactType = EReContactType.IncompleteInterview,
                RetryDateTimeUtc = cb.CallbackDateTimeUtc,
                Address = null,
                CountryCode = cb.CountryCode,
                DialerSampleType = cb.DialerSampleType,
                DialerValue = cb.DialerValue,
                DialerInternationalValue = cb.DialerInternationalValue,
                ClientLanguage = cb.ClientLanguage,
                IsRecording = cb.IsRecording,
                Notes = retryNotes,
                ServerJson = retryJson
            };
        }
    }
}
