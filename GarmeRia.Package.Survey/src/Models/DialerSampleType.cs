using System;

namespace GarmeRia.Package.Survey.Models
{
    /// <summary>
    /// How a poll gets its respondents (sample flags) and how it dials them (dialer flags), as
    /// flags that combine. Names that differ only in spelling or brand share one value.
    /// </summary>
    [Flags]
    public enum DialerSampleType
    {
        Unknown = 0,
        None = Unknown,
        NotSet = Unknown,
        QuavivioSample = 1 << 0,
        GeoPollSample = QuavivioSample,
        QuaviVio = QuavivioSample,
        ManualInput = 1 << 1,
        ManualEntry = ManualInput,
        UniqueCodeInput = 1 << 2,
        UniqueCode = UniqueCodeInput,
        PhoneDialer = 1 << 3,
        OtherDialer = 1 << 4,
        ExternalDialer = 1 << 5,
        Capi = 1 << 6,
        Cati = 1 << 7,
        ReContact = 1 << 8,
        CatiInbound = 1 << 9,
        CatiOutbound = 1 << 10,
        Local = 1 << 11,
        // The two dialers the app dials with (InterviewProcess.MakeCallAsync).
        AutoDial = PhoneDialer,
        ManualDial = OtherDialer,
        NumberGenerator = 1 << 14,
        Telephone = 1 << 15,
        Mobile = 1 << 16,
        GsmUserId = 1 << 17,
        ExternalQuaviVio = 1 << 18,
        ExternalGsmUserId = 1 << 19,
        GpUserCell = 1 << 20,
        GpUserPhone = 1 << 21,
        GpUserBackupPhone = 1 << 22,
        GpUserExternalPhone = 1 << 23,
        GpUserExternalBackupPhone = 1 << 24,
        BrcPhone = 1 << 25,
        CatiUniqueCode = 1 << 26
    }
}
