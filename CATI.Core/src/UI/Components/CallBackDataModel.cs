/*
 * Holds the poll, date, time, address and notes for a call-back, and joins the separate date and
 * time into one local or UTC moment.
 */
using System;
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Components;

public class CallBackDataModel : NotifyBase
{
    /// <summary>
    /// Plain auto-property, so unlike the others it does not pass through SetProperty.
    /// </summary>
    public bool FromActionButton { get; set; }
    
    private long? _pollId;

    public long? PollId
    {
        get => _pollId;
        set => SetProperty(ref _pollId, value);
    }

    private DateTime _localDate;

    public DateTime LocalDate
    {
        get => _localDate;
        set => SetProperty(ref _localDate, value);
    }

    private TimeSpan _localTime;

    public TimeSpan LocalTime
    {
        get => _localTime;
        set => SetProperty(ref _localTime, value);
    }

    private string _address;

    public string Address
    {
        get => _address;
        set => SetProperty(ref _address, value);
    }
    
    private string _notes;

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public DateTime GetDateTimeCombinedLocal()
    {
        // Only the Hours and Minutes components are used, so seconds are zeroed and whole days
        // dropped: a LocalTime of 1.02:30:45 gives 02:30:00 on LocalDate.
        return new DateTime(LocalDate.Year, LocalDate.Month, LocalDate.Day, LocalTime.Hours, LocalTime.Minutes, 0, DateTimeKind.Local);
    }

    public DateTime GetDateTimeCombinedUtc()
    {
        // The Local kind makes ToUniversalTime shift by the machine's time zone offset.
        return GetDateTimeCombinedLocal().ToUniversalTime();
    }
}
