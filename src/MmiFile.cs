/*
 * Reads and writes a score as an INI-like text file with a [mml-score] header, one block of lines
 * per track, and optional [marker] and [time-signature] sections. Save splits the Score into
 * tracks, encodes each track's parts as MML text and maps instrument names to program numbers.
 * Load walks the lines with one index in the same fixed order, decodes the MML back into parts,
 * assigns part types by position and maps program numbers back to names. Missing or unparsable
 * required lines raise an exception carrying Resources.FileBroken.
 */
namespace NekoChord
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Properties;

	/// <summary>
	/// メインウィンドウ上の楽譜全体の編集情報を提供します。
	/// </summary>
	internal class MmiFile
	{

		/// <summary>
		/// 指定したパスにmmiファイルとして保存します。
		/// </summary>
		/// <param name="file">保存するmmiファイル名（拡張子込み、フルパス指定可）。</param>
		public void Save( string file )
		{
			// StreamWriter creates or overwrites the file, and the using block closes it even if
			// writing throws.
			using ( var stream = new StreamWriter( file ) )
			{
				//
				// [mml-score]セクション
				//
				stream.WriteLine( "[mml-score]" );
				stream.WriteLine( "version=1" );
				stream.WriteLine( "title=" );
				stream.WriteLine( "author=" );
				// The first Beats entry becomes the time= line; First throws if Beats is empty,
				// and later entries go to [time-signature].
				stream.WriteLine( "time=" + (int)this.Score.Beats.First().Value.Numerator + "/" + (int)this.Score.Beats.First().Value.Denominator );
				stream.Write( "tempo=" );
				var tempos = this.Score.Tempos.ToList();
				// Tempos are written as tick T value pairs joined by commas, e.g.
				// tempo=0T120,1920T140.
				for ( int i = 0; i < tempos.Count; i++ )
				{
					stream.Write( tempos[i].Key + "T" + tempos[i].Value );
					if ( i + 1 < tempos.Count )
					{
						stream.Write( "," );
					}
				}
				stream.WriteLine();

				//
				// [mml-track]セクション
				//
				foreach ( var track in Track.Generate( this.Score ) )
				{
					string mml = "";
					// Chorus is included only when present, giving three or four parts, with one
					// empty int-to-int dictionary supplied for each part.
					if ( track.Chorus == null )
					{
						mml = Mml.ToMml( new List<Part>() { track.Melody, track.Chord1, track.Chord2 },
							new List<IDictionary< int, int >>() { new SortedDictionary<int, int>(), new SortedDictionary<int, int>(), new SortedDictionary<int, int>() } );
					}
					else
					{
						mml = Mml.ToMml( new List<Part>() { track.Melody, track.Chord1, track.Chord2, track.Chorus},
							new List<IDictionary< int, int >>() { new SortedDictionary<int, int>(), new SortedDictionary<int, int>(), new SortedDictionary<int, int>(), new SortedDictionary<int, int>() } );
					}

					stream.WriteLine( "mml-track=" + mml );

					// Load uses the whole value after the first '=' as a prefix for every part name.
					string name = Resources.Track;
					if ( track.Melody != null ) name += "/" + track.Melody.Name;
					if ( track.Chord1 != null ) name += "/" + track.Chord1.Name;
					if ( track.Chord2 != null ) name += "/" + track.Chord2.Name;
					if ( track.Chorus != null ) name += "/" + track.Chorus.Name;
					stream.WriteLine( "name=" + name );

					stream.Write( "program=" );
					// The last non-null part among Melody, Chord1 and Chord2 decides program=;
					// e.g. Melody Flute with Chord2 Harp writes 24, and with all three null, Piano
					// gives 21.
					string instrument = "Piano";
					if ( track.Melody != null ) instrument = track.Melody.Instrument;
					if ( track.Chord1 != null ) instrument = track.Chord1.Instrument;
					if ( track.Chord2 != null ) instrument = track.Chord2.Instrument;
					stream.WriteLine( InstrumentNameToNumber( instrument ) );

					// -1 marks a track without Chorus; Load maps it to Piano but applies that only
					// to a fourth part.
					if ( track.Chorus != null )
					{
						stream.Write( "songProgram=" );
						stream.WriteLine( InstrumentNameToNumber( track.Chorus.Instrument ) );
					}
					else
					{
						stream.WriteLine( "songProgram=-1" );
					}
					// Pan and visibility are written as constants; Load skips both lines.
					stream.WriteLine( "panpot=64" );
					stream.WriteLine( "visible=true" );
				}

				//
				// [marker]セクション
				//
				if ( this.Score.Comments.Count >= 1 )
				{
					stream.WriteLine( "[marker]" );
					foreach ( var comment in this.Score.Comments )
					{
						stream.WriteLine( comment.Key + "=" + comment.Value );
					}
				}

				//
				// [time-signature]セクション
				//
				if ( this.Score.Beats.Count >= 2 )
				{
					stream.WriteLine( "[time-signature]" );
					var beats = this.Score.Beats.ToList();
					for ( int i = 1; i < beats.Count; i++ )
					{
						stream.WriteLine( beats[i].Key + "=" + (int)beats[i].Value.Numerator + "/" + (int)beats[i].Value.Denominator );
					}
				}
			}
		}

		/// <summary>
		/// Maps an instrument name to its program number; any unlisted name, including null, falls
		/// back to 21, the same number as Piano.
		/// </summary>
		private static string InstrumentNameToNumber( string name )
		{
			switch ( name )
			{
				case "Lute": return "0";
				case "Ukulele": return "1";
				case "Mandolin": return "2";
				case "Lute (1)": return "50";
				case "Ukulele (1)": return "51";
				case "Mandolin (1)": return "52";
				case "Recorder": return "3";
				case "Pipe": return "4";
				case "Flute": return "5";
				case "Oboe": return "6";
				case "Tuba": return "18";
				case "Lyra": return "19";
				case "electricguitar": return "20";
				case "Piano": return "21";
				case "Viollin_vt": return "22";
				case "Cello": return "23";
				case "Harp": return "24";
				case "Viollin_long": return "25";
				case "Cello_Marcato": return "26";
				case "Flute (1)": return "55";
				case "Whistle_Nonvib": return "56";
				case "Chime": return "77";
				case "song": return "110";
				case "song (1)": return "100";
				case "song (2)": return "92";
				case "song (3)": return "91";
				case "song (4)": return "90";
				case "song (5)": return "93";
				case "song (6)": return "94";
				case "song (7)": return "80";
				case "song (8)": return "81";
				case "song (9)": return "82";
				case "song (10)": return "83";
				case "song (11)": return "84";
				case "song (12)": return "120";
				case "song (13)": return "121";
				default: return "21";
			}
		}

		/// <summary>
		/// Skips lines until one starts with [mml-score], then reads the header lines in fixed
		/// order. The section loop after the tracks runs index to the end of the file, so only the
		/// first [mml-score] block is read. A file without that header yields an empty score with a
		/// default tempo.
		/// </summary>
		public static MmiFile Load( string file )
		{
			var result = new MmiFile();

			var lines = System.IO.File.ReadAllLines( file );
			int index = 0;
			while ( index < lines.Length )
			{
				if ( !lines[index].StartsWith( "[mml-score]" ) )
				{
					index++;
					continue;
				}

				// [mml-score]
				string header = lines[index++];
				// These header lines are consumed without checking their content; only the
				// presence of a following line is required.
				if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );

				// version=1
				string version = lines[index++];
				if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );

				// title=
				string title = lines[index++];
				if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );

				// author=
				string author = lines[index++];
				if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );

				// time=4/4
				string[] time = lines[index++].Split( '=' );
				if ( time.Length != 2 ) throw new Exception( Resources.FileBroken );
				string[] fraction = time[1].Split( '/' );
				if ( fraction.Length != 2 ) throw new Exception( Resources.FileBroken );
				int num, den;
				if ( !int.TryParse( fraction[0], out num ) || !int.TryParse( fraction[1], out den ) )
				{
					throw new Exception( Resources.FileBroken );
				}
				var beat = new Beat()
				{
					Numerator = (Numerator)num,
					Denominator = (Denominator)den,
				};
				result.Score.Beats.Add( 0, beat );

				// tempo=0T120
				if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );
				// The tempo line is optional, and empty entries are skipped, so tempo= alone adds
				// nothing and the tick-0 default is added at the end.
				if ( lines[index].StartsWith( "tempo=" ) )
				{
					string[] tempo = lines[index++].Split( '=' );
					if ( tempo.Length != 2 ) throw new Exception( Resources.FileBroken );
					foreach ( var entry in tempo[1].Split( ',' ) )
					{
						if ( entry == "" ) continue;
						var fields = entry.Split( 'T' );
						int tick, tempoValue;
						if ( fields.Length != 2 || !int.TryParse( fields[0], out tick ) || !int.TryParse( fields[1], out tempoValue ) ) throw new Exception( Resources.FileBroken );
						result.Score.Tempos.Add( tick, tempoValue );
					}
				}

				// Each track is a fixed run of lines: mml-track, name, program, songProgram and
				// panpot, then an optional visible. Any other line in place of mml-track ends the
				// track list.
				while ( index < lines.Length && lines[index].StartsWith( "mml-track=" ) )
				{
					// mml-track=...
					string[] mml = lines[index++].Split( '=' );
					// Splitting on every '=' means an MML text containing '=' is rejected as
					// broken.
					if ( mml.Length != 2 ) throw new Exception( Resources.FileBroken );
					IList<Part> parts;
					IDictionary<int, int> tempos;
					parts = Mml.Parse( mml[1], out tempos );
					// Part types are not stored in the file. The first loaded part becomes Melody,
					// the next two Chord and a fourth Chorus.
					if ( parts.Count >= 1 )
					{
						parts[0].Type = PartType.Melody;
						parts[0].Color = PartColor.Generate();
					}
					if ( parts.Count >= 2 )
					{
						parts[1].Type = PartType.Chord;
						parts[1].Color = PartColor.Generate();
					}
					if ( parts.Count >= 3 )
					{
						parts[2].Type = PartType.Chord;
						parts[2].Color = PartColor.Generate();
					}
					if ( parts.Count == 4 )
					{
						parts[3].Type = PartType.Chorus;
						parts[3].Color = PartColor.Generate();
					}

					// name=Track/メロディ/コード1/コード2
					if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );
					// The split is limited to two pieces, so the track name may itself contain
					// '='.
					string[] partNames = lines[index++].Split( new[] { '=' }, 2 );
					if ( partNames.Length != 2 ) throw new Exception( Resources.FileBroken );
					string trackName = partNames[1];
					// Example: name=X makes the first part X/ plus Resources.Melody, the second X/
					// plus Resources.Chord1, and so on by position.
					if ( parts.Count >= 1 ) parts[0].Name = trackName + "/" + Resources.Melody;
					if ( parts.Count >= 2 ) parts[1].Name = trackName + "/" + Resources.Chord1;
					if ( parts.Count >= 3 ) parts[2].Name = trackName + "/" + Resources.Chord2;
					if ( parts.Count == 4 ) parts[3].Name = trackName + "/" + Resources.Chorus;

					string defaultInstrument;
					// program=21
					if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );
					string[] program = lines[index++].Split( '=' );
					if ( program.Length != 2 ) throw new Exception( Resources.FileBroken );
					int programNumber;
					// The program number goes to the first three parts only, and an unknown number
					// becomes Piano.
					if ( program.Length != 2 || !int.TryParse( program[1], out programNumber ) ) throw new Exception( Resources.FileBroken );
					defaultInstrument = NumberToInstrumentName( programNumber );

					if ( parts.Count >= 1 ) parts[0].Instrument = defaultInstrument;
					if ( parts.Count >= 2 ) parts[1].Instrument = defaultInstrument;
					if ( parts.Count >= 3 ) parts[2].Instrument = defaultInstrument;

					// songProgram=-1
					if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );
					string[] songProgram = lines[index++].Split( '=' );
					if ( songProgram.Length != 2 ) throw new Exception( Resources.FileBroken );
					int songProgramNumber;
					if ( songProgram.Length != 2 || !int.TryParse( songProgram[1], out songProgramNumber ) ) throw new Exception( Resources.FileBroken );
					string songInstrument = NumberToInstrumentName( songProgramNumber );
					// The fourth part, the chorus, takes its instrument from songProgram instead.
					if ( parts.Count >= 4 ) parts[3].Instrument = songInstrument;

					// panpot=64
					if ( index >= lines.Length ) throw new Exception( Resources.FileBroken );
					// The panpot line is skipped without reading its value, but it must exist.
					index++;

					// visible=true
					if ( index < lines.Length && lines[index].StartsWith( "visible=" ) )
					{
						index++;
					}

					foreach ( var part in parts )
					{
						result.Score.Parts.Add( part );
					}
				}

				//
				// marker
				//
				while ( index < lines.Length )
				{
					if ( !lines[index].StartsWith( "[marker]" ) && !lines[index].StartsWith( "[time-signature]" ) )
					{
						index++;
						continue;
					}
					if ( lines[index].StartsWith( "[marker]" ) )
					{
						index++;
						while ( index < lines.Length && !lines[index].StartsWith( "[" ) )
						{
							string markerLine = lines[index++];
							if ( markerLine == "" ) continue;
							// Only the first '=' ends the tick, so the text may hold '='.
							string[] marker = markerLine.Split( new[] { '=' }, 2 );
							int tick;
							if ( marker.Length != 2 || !int.TryParse( marker[0], out tick ) ) throw new Exception( Resources.FileBroken );
							// When a tick repeats, the first marker is kept and later ones are
							// dropped.
							if ( !result.Score.Comments.ContainsKey( tick ) ) result.Score.Comments.Add( tick, marker[1] );
						}
					}
					else if ( lines[index].StartsWith( "[time-signature]" ) )
					{
						//
						// time-signature
						//
						index++;
						while ( index < lines.Length && !lines[index].StartsWith( "[" ) )
						{
							string timeSigLine = lines[index++];
							if ( timeSigLine == "" ) continue;
							// Each entry is tick=num/den with integer parts, e.g. 1920=3/4, added
							// as a beat at that tick.
							string[] timeSig = timeSigLine.Split( '=' );
							int tick;
							if ( timeSig.Length != 2 || !int.TryParse( timeSig[0], out tick ) ) throw new Exception( Resources.FileBroken );
							timeSig = timeSig[1].Split( '/' );
							int numerator, denominator;
							if ( timeSig.Length != 2 || !int.TryParse( timeSig[0], out numerator ) || !int.TryParse( timeSig[1], out denominator ) ) throw new Exception( Resources.FileBroken );
							result.Score.Beats.Add( tick, new Beat() { Numerator = (Numerator)numerator, Denominator = (Denominator)denominator } );
						}
					}
				}
				// The call receives only a temporary AppModel wrapping the loaded score, so
				// ModelUtil's adjustment works on this score before it is returned.
				ModelUtil.CeilingPartsLengthToBarSize( new AppModel() { Editor = new EditorModel() { Score = result.Score } } );
			}

			// Guarantees a tempo at tick 0, set to 120 when the file gave none there.
			if ( !result.Score.Tempos.ContainsKey( 0 ) ) result.Score.Tempos.Add( 0, 120 );

		return result;
		}

		/// <summary>
		/// Inverse of InstrumentNameToNumber; any unlisted number, including -1 from songProgram,
		/// yields Piano.
		/// </summary>
		private static string NumberToInstrumentName( int number )
		{
			switch ( number )
			{
				case 0: return "Lute";
				case 1: return "Ukulele";
				case 2: return "Mandolin";
				case 50: return "Lute (1)";
				case 51: return "Ukulele (1)";
				case 52: return "Mandolin (1)";
				case 3: return "Recorder";
				case 4: return "Pipe";
				case 5: return "Flute";
				case 6: return "Oboe";
				case 18: return "Tuba";
				case 19: return "Lyra";
				case 20: return "electricguitar";
				case 21: return "Piano";
				case 22: return "Viollin_vt";
				case 23: return "Cello";
				case 24: return "Harp";
				case 25: return "Viollin_long";
				case 26: return "Cello_Marcato";
				case 55: return "Flute (1)";
				case 56: return "Whistle_Nonvib";
				case 77: return "Chime";
				case 92: return "song (2)";
				case 91: return "song (3)";
				case 90: return "song (4)";
				case 93: return "song (5)";
				case 94: return "song (6)";
				case 80: return "song (7)";
				case 81: return "song (8)";
				case 82: return "song (9)";
				case 83: return "song (10)";
				case 84: return "song (11)";
				case 100: return "song (1)";
				case 110: return "song";
				case 120: return "song (12)";
				case 121: return "song (13)";
				default: return "Piano";
			}
		}

		/// <summary>
		/// Starts as an empty Score so Load can add beats, tempos, parts and comments directly.
		/// </summary>
		public Score Score = new Score();
	}
}
