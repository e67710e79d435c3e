/*
 * Holds the basic options as plain public fields. SetInitialValue fills in defaults, Clone copies
 * them field by field, and Equals with GetHashCode compare by value across all six fields, so two
 * separately built instances with the same settings count as equal.
 */
namespace NekoChord
{
    public class BasicSettingModel
    {
        /// <summary>
        /// Path string; Equals compares it with string ==, which is an ordinal, case-sensitive
        /// comparison.
        /// </summary>
        public string DlsFolder;
        /// <summary>
        /// Note 長さの修正
        /// </summary>
        public bool FixInvalidLengthNotes;
        /// <summary>
        /// ハーモニック調整
        /// </summary>
        public bool AdjustToHarmonic;
        /// <summary>
        /// 連続した不可聴調整回避
        /// </summary>
        public bool AvoidConsecutiveHidden;
        /// <summary>
        /// オクターブ変更を許容
        /// </summary>
        public bool AllowOcturveJump;
        /// <summary>
        /// お気に入りを優先使用
        /// </summary>
        public bool FavoritePreferentially;

        /// <summary>
        /// Overwrites every field with its default; of the five flags only AllowOcturveJump starts
        /// false. Until this runs, DlsFolder is null.
        /// </summary>
        public void SetInitialValue()
        {
            DlsFolder = @"C:\Nexon\Mabinogi\mp3";
            FixInvalidLengthNotes = true;
            AdjustToHarmonic = true;
            AvoidConsecutiveHidden = true;
            AllowOcturveJump = false;
            FavoritePreferentially = true;
        }

        /// <summary>
        /// A field-by-field copy is enough here, since every field is a string or a bool, so the
        /// copy shares no mutable state with the source.
        /// </summary>
        public BasicSettingModel Clone()
        {
            return new BasicSettingModel
            {
                DlsFolder = DlsFolder,
                FixInvalidLengthNotes = FixInvalidLengthNotes,
                AdjustToHarmonic = AdjustToHarmonic,
                AvoidConsecutiveHidden = AvoidConsecutiveHidden,
                AllowOcturveJump = AllowOcturveJump,
                FavoritePreferentially = FavoritePreferentially,
            };
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj)) return true;
            var other = obj as BasicSettingModel;
            if (other == null) return false;
            return other.DlsFolder == DlsFolder
                && other.FixInvalidLengthNotes == FixInvalidLengthNotes
                && other.AdjustToHarmonic == AdjustToHarmonic
                && other.AvoidConsecutiveHidden == AvoidConsecutiveHidden
                && other.AllowOcturveJump == AllowOcturveJump
                && other.FavoritePreferentially == FavoritePreferentially;
        }

        /// <summary>
        /// XORs the hashes of the same six fields that Equals compares, so equal instances always
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return DlsFolder.GetHashCode()
                ^ FixInvalidLengthNotes.GetHashCode()
                ^ AdjustToHarmonic.GetHashCode()
                ^ AvoidConsecutiveHidden.GetHashCode()
                ^ AllowOcturveJump.GetHashCode()
                ^ FavoritePreferentially.GetHashCode();
        }
    }
}
