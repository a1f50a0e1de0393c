/*
 * Defines a list cell that sets its view to a one-row grid with an auto-sized column and a
 * star-sized column.
 */
namespace CATI.Core.UI.ViewModels
{
	using CATI.Core.Models;
	using Xamarin.Forms;

	public class SearchPopUpViewCell: ViewCell
	{
		public SearchPopUpViewCell(QualityCheckData data)
		{
			var grid = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
			};
			
			grid.ColumnDefinitions.Add( new ColumnDefinition{ Width = GridLength.Auto });
			grid.ColumnDefinitions.Add( new ColumnDefinition{ Width = GridLength.Star });

			grid.RowDefinitions.Add( new RowDefinition{ Height = GridLength.Auto });
			
			View = grid;
		}
	}
}
