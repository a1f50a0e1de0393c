/*
 * Display wrapper for one billing cash-out price point in the amount dialog. It adds bindable
 * flags for selection, selectability and bold styling.
 */
using GarmeRia.UI.Common.ViewModels;
using Xamarin.Forms;
using CATI.Core.Models;

namespace CATI.Core.UI.Pages.Billing;

public class DialogSelectAmountObjDisp : ObjectDisplay<BillingCashOutPricePoint>
{
    private bool _selected;
    /// <summary>
    /// Items start active, so each one can be picked until this is cleared.
    /// </summary>
    private bool _active = true;
    private bool _setBold;

    public bool Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }

    public bool Active
    {
        get => _active;
        set => SetProperty(ref _active, value);
    }

    public bool SetBold
    {
        get => _setBold;
        set => SetProperty(ref _setBold, value);
    }
}
