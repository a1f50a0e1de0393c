/*
 * Chooses which DataTemplate draws each row of the earnings list by matching the row's
 * EarningsItem.Type to one of five template properties. Those properties are set by whoever
 * configures the selector. A row that is not an EarningsItem, or whose type matches none of the
 * five, is logged and gets a null template.
 */
using System;
using GarmeRia.Core;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    public class EarningsHomeTemplateSelector : DataTemplateSelector
    {

        public DataTemplate TitleHeader { get; set; }
        public DataTemplate SectionHeader { get; set; }
        public DataTemplate DateHeader { get; set; }
        public DataTemplate CreditItem { get; set; }
        public DataTemplate CashOutItem { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if(item is EarningsItem earningsItem)
            {
                // EarningsItemType.None, which the transaction converter returns for unknown
                // transaction kinds, matches no case here and falls to the default branch.
                switch(earningsItem.Type)
                {
                    case EarningsItemType.TitleHeader:
                        return TitleHeader;
                    case EarningsItemType.SectionHeader:
                        return SectionHeader;
                    case EarningsItemType.DateHeader:
                        return DateHeader;
                    case EarningsItemType.CreditItem:
                        return CreditItem;
                    case EarningsItemType.CashOutItem:
                        return CashOutItem;
                    default:
                        Log.Error("Unknwon Display Enum Type " + earningsItem.Type.ToString());
                        return null;
                }
            }
            Log.Error("Unknown object type for item");
            return null;
        }
    }
}
