/*
 * Estimates loudness from rendered audio. A window of 8820 samples goes through a high-shelf and
 * then a high-pass biquad, the squared results are averaged, and the mean becomes a decibel figure
 * that is raised to zero if negative. One overload renders the chord at the editor cursor, another
 * measures a window of an existing sample array, and the graph method measures consecutive windows
 * of the whole rendered score in parallel.
 */
namespace NekoChord
{
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;

	public class Loudness
	{
		/// <summary>
		/// Seconds between measurements; the code uses the literal 22050 * 2 / 5 = 8820 samples,
		/// which is this interval at 22050 Hz.
		/// </summary>
		public const double IntervalSeconds = 0.4;

		public static async Task< double? > Calculate( CancellationTokenSource token )
		{
			await Task.Delay( 0 );

			var wave = Sound.PrepareChordSoundSource(
				MainWindow.Model.Editor.Score.Parts,
				MainWindow.Model.Editor.Cursor,
				MainWindow.Model.Editor.Score.Tempos
				);
			// Cancellation is polled only between stages; a running stage is not interrupted, and
			// a cancelled run returns null.
			if ( token.IsCancellationRequested )
			{
				return null;
			}
			// A render shorter than 8820 samples leaves the tail zero and a longer one is
			// truncated, so only the first 0.4 s at the cursor count.
			int length = ( 22050 * 2 / 5 );
			var input = new double[ length ];
			for ( int i = 0; i < input.Length && i < wave.Length; i++ )
			{
				input[i] = wave[i];
			}

			if ( token.IsCancellationRequested )
			{
				return null;
			}
			var highShelf = new HiShelfFilter();
			var highShelfApplied = highShelf.Execute( input );

			if ( token.IsCancellationRequested )
			{
				return null;
			}
			var hiPass = new HiPassFilter();
			var hiPassApplied = hiPass.Execute( highShelfApplied );

			if ( token.IsCancellationRequested )
			{
				return null;
			}
			double mean = 0;
			foreach ( var sample in hiPassApplied ) mean += sample * sample;
			mean /= hiPassApplied.Length;

			if ( token.IsCancellationRequested )
			{
				return null;
			}
			// Example: a mean square of 1,000,000 gives -0.691 + 60 = 59.309. A silent window has
			// mean 0, so Log10 returns negative infinity and the clamp below turns it into 0.
			double LUFS = -0.691 + 10.0 * System.Math.Log10( mean );

			if ( LUFS < 0.0 ) LUFS = 0.0;
			return LUFS;
		}

		public static double Calculate( short[] wave, int startPosition )
		{
			int length = ( 22050 * 2 / 5 );
			var input = new double[length];
			for ( int i = 0; i < input.Length && startPosition + i < wave.Length; i++ )
			{
				input[i] = wave[startPosition + i];
			}

			var highShelf = new HiShelfFilter();
			var highShelfApplied = highShelf.Execute( input );

			var hiPass = new HiPassFilter();
			var hiPassApplied = hiPass.Execute( highShelfApplied );

			double mean = 0;
			foreach ( var sample in hiPassApplied ) mean += sample * sample;
			mean /= hiPassApplied.Length;

			double LUFS = -0.691 + 10.0 * System.Math.Log10( mean );

			if ( LUFS < 0.0 ) LUFS = 0.0;
			return LUFS;
		}

		/// <summary>
		/// 楽譜全体について、一定間隔ごとのラウドネスのリストを返却します。
		/// </summary>
		public static async Task< IList< double > > CalculateGraph( CancellationTokenSource token )
		{
			var wave = await Sound.PrepareScoreSoundSource( MainWindow.Model.Editor.Score, MainWindow.Model.ToneSetting.OvertoneRatios, MainWindow.Model.ToneSetting.DecayRatios );
			if ( token.IsCancellationRequested )
			{
				return null;
			}

			// Windows start every 8820 samples; 20000 samples give starts at 0, 8820 and 17640,
			// the last holding 2360 real samples followed by zeros.
			int interval = 22050 * 2 / 5; // = Int(22050 * 0.4:ボリューム計測間隔)
			var tasks = new List< Task< double > >();
			for ( int i = 0; i < wave.Length; i += interval )
			{
				if ( token.IsCancellationRequested )
				{
					return null;
				}
				// The for variable i is shared by all iterations, so each lambda captures its own
				// copy of the start.
				int startPosition = i;
				tasks.Add( Task.Run(
					() => Calculate( wave, startPosition )
					) );
			}
			// Results are read in list order, so the returned list follows window order although
			// the tasks run in parallel.
			await Task.WhenAll( tasks );

			var results = new List< double >();
			foreach ( var task in tasks )
			{
				results.Add( task.Result );
			}
			return results;
		}
	}

	/// <summary>
	/// High shelf filter (biquad).
	/// Only iir coeffs are calculated in constructor.
	/// </summary>
	public class HiShelfFilter
	{
		private readonly double a0;
		private readonly double a1;
		private readonly double a2;
		private readonly double b0;
		private readonly double b1;
		private readonly double b2;

		/// <summary>
		/// Second-order filter history values.
		/// </summary>
		double in1;
		/// <summary>
		/// The previous two inputs and outputs start at zero and persist across Execute calls, so a
		/// reused instance continues the previous signal.
		/// </summary>
		double in2;
		double out1;
		double out2;

		public HiShelfFilter( double samplingRate = 22050.0, double cutoffFrequency = 1500.0, double q = 0.707, double gain = 4.0 )
		{
			// K is the cutoff in radians per sample, and V0 is the linear amplitude of the shelf;
			// for example, the default 4 dB gives 10^(4/40) ≈ 1.259.
			double K = 2.0 * System.Math.PI * cutoffFrequency / samplingRate;
			double V0 = System.Math.Pow( 10, gain / 40.0 );
			double root = System.Math.Sqrt( V0 ) / q;
			this.a0 = V0 + 1.0 - ( V0 - 1.0 ) * System.Math.Cos( K ) + root * System.Math.Sin( K );
			this.a1 = 2.0 * ( V0 - 1.0 - ( V0 + 1.0 ) * System.Math.Cos( K ) );
			this.a2 = V0 + 1.0 - ( V0 - 1.0 ) * System.Math.Cos( K ) - root * System.Math.Sin( K );
			this.b0 = V0 * ( V0 + 1.0 + ( V0 - 1.0 ) * System.Math.Cos( K ) + root * System.Math.Sin( K ) );
			this.b1 = -2.0 * V0 * ( V0 - 1.0 + ( V0 + 1.0 ) * System.Math.Cos( K ) );
			this.b2 = V0 * ( V0 + 1.0 + ( V0 - 1.0 ) * System.Math.Cos( K ) - root * System.Math.Sin( K ) );
		}

		public double[] Execute( double[] input )
		{
			var output = new double[input.Length];
			for ( int index = 0; index < output.Length; index++ )
			{
				output[index] = this.b0 / this.a0 * input[index]
					+ this.b1 / this.a0 * this.in1
					+ this.b2 / this.a0 * this.in2
					- this.a1 / this.a0 * this.out1
					- this.a2 / this.a0 * this.out2;
				this.in2 = this.in1;
				this.in1 = input[index];
				this.out2 = this.out1;
				this.out1 = output[index];
			}
			return output;
		}
	}

	/// <summary>
	/// High pass filter (biquad).
	/// Only iir coeffs are calculated in constructor.
	/// </summary>
	public class HiPassFilter
	{
		private readonly double a0;
		private readonly double a1;
		private readonly double a2;
		private readonly double b0;
		private readonly double b1;
		private readonly double b2;

		/// <summary>
		/// Second-order filter history values.
		/// </summary>
		double in1;
		double in2;
		double out1;
		double out2;

		public HiPassFilter( double samplingRate = 22050.0, double cutoffFrequency = 37.50, double q = 0.860 )
		{
			double w = 2.0 * System.Math.PI * cutoffFrequency / samplingRate;
			double alpha = System.Math.Sin( w ) / ( 2 * q );
			this.a0 = 1.0 + alpha;
			this.a1 = -2.0 * System.Math.Cos( w );
			this.a2 = 1.0 - alpha;
			// b0 + b1 + b2 = 0, so a constant input settles to zero output, which removes DC and
			// very low frequencies.
			this.b0 = ( 1.0 + System.Math.Cos( w ) ) / 2.0;
			this.b1 = -( 1.0 + System.Math.Cos( w ) );
			this.b2 = ( 1.0 + System.Math.Cos( w ) ) / 2.0;
		}

		public double[] Execute( double[] input )
		{
			var output = new double[input.Length];
			for ( int index = 0; index < output.Length; index++ )
			{
				output[index] = this.b0 / this.a0 * input[index]
					+ this.b1 / this.a0 * this.in1
					+ this.b2 / this.a0 * this.in2
					- this.a1 / this.a0 * this.out1
					- this.a2 / this.a0 * this.out2;
				this.in2 = this.in1;
				this.in1 = input[index];
				this.out2 = this.out1;
				this.out1 = output[index];
			}
			return output;
		}
	}
}
