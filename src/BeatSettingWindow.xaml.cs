/*
 * Dialog for picking a time signature, with both lists defaulting to 4. It hands the chosen Beat
 * back to the caller along with a flag telling whether OK was pressed.
 */
namespace NekoChord
{
	using System;
	using System.Windows;

	public partial class BeatSettingWindow : Window
	{
		public bool SuccessfullyClosed;
		public Beat Beat;

		public BeatSettingWindow()
		{
			this.InitializeComponent();

			foreach ( var item in Enum.GetValues( typeof( Numerator ) ) )
			{
				this.comboNumerator.Items.Add( (int)item );
			}
			this.comboNumerator.SelectedItem = 4;

			foreach ( var item in Enum.GetValues( typeof( Denominator ) ) )
			{
				this.comboDenominator.Items.Add( (int)item );
			}
			this.comboDenominator.SelectedItem = 4;

			this.Closed += ( s, e ) =>
			{
				this.SuccessfullyClosed = false;
			};
		}

		private void OKClicked( object sender, RoutedEventArgs e )
		{
			this.Beat = new Beat()
			{
				Numerator = (Numerator)this.comboNumerator.SelectedItem,
				Denominator = (Denominator)this.comboDenominator.SelectedItem,
			};
			// Close raises Closed, whose handler clears the flag, so the flag must be set true
			// after this call or it would be overwritten.
			this.Close();
			this.SuccessfullyClosed = true;
		}

		private void CancelClicked( object sender, RoutedEventArgs e )
		{
			this.Close();
			this.SuccessfullyClosed = false;
		}
	}
}
