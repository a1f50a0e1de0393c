/*
 * List row for the amount dialog. It shows a RadioViewCell and, on tap, passes the row's bound
 * item to the given callback.
 */
using System;
using Xamarin.Forms;
using CATI.Core.UI.Components;

namespace CATI.Core.UI.Pages.Billing;

public class DialogSelectAmountViewCell : ViewCell
{
    public DialogSelectAmountViewCell(Action<DialogSelectAmountObjDisp> action)
    {
        
        RadioViewCell radioCell = new RadioViewCell();

        
        var tapGestureRecognizer = new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                // The item is read at tap time, since row cells are reused with changing binding
                // contexts. Any other context makes the tap do nothing.
                var dispObj = BindingContext as DialogSelectAmountObjDisp;

                if (dispObj != null)
                {
                    action?.Invoke(dispObj);
                }
            })
        };
        
        radioCell.GestureRecognizers.Add(tapGestureRecognizer);
        View = radioCell;
    }
}
