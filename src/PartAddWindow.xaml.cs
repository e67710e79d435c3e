/*
 * Dialog collecting a new part's name, type and color. The color button opens a Windows Forms
 * color picker seeded with the current color, and a flag records whether OK closed the dialog.
 */
namespace NekoChord
{
	using System.Windows;

	public partial class PartAddWindow : Window
	{
		public bool SuccessfullyClosed;

		public string PartName
		{
			get { return this.textName.Text; }
		}

		public PartType PartType
		{
			get
			{
				if ( this.radioMelody.IsChecked == true ) return PartType.Melody;
				if ( this.radioRoot.IsChecked == true ) return PartType.Root;
				if ( this.radioChord.IsChecked == true ) return PartType.Chord;
				// With no other radio button checked, the type falls back to Chorus.
				return PartType.Chorus;
			}
		}
		public Rgb PartColor
		{
			get;
			private set;
		}

		public PartAddWindow( Rgb initialColor )
		{
			this.InitializeComponent();
			this.PartColor = initialColor;
			this.buttonColor.Background = GradationBrush.From( initialColor );

			// カラーボタンのイベント
			this.buttonColor.Click += ( s, e ) =>
			{
				var dialog = new System.Windows.Forms.ColorDialog()
				{
					Color = System.Drawing.Color.FromArgb( (int)this.PartColor.R, (int)this.PartColor.G, (int)this.PartColor.B ),
				};
				// Cancelling the picker leaves the color and the button background unchanged.
				if ( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					this.PartColor = new Rgb() { R = dialog.Color.R, G = dialog.Color.G, B = dialog.Color.B };
					this.buttonColor.Background = GradationBrush.From( this.PartColor );
				}
			};

			this.Closed += ( s, e ) =>
			{
				this.SuccessfullyClosed = false;
			};
		}

		private void OKClicked( object sender, RoutedEventArgs e )
		{
			// Closed clears the flag during Close, so it is set true only afterwards.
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
