/*
 * Bundles the nine sub-models that make up the application state and forwards reset, copy and
 * comparison to each one. Clone and Equals cover every sub-model. The two content comparisons look
 * only at the editor, plus two settings for verification, so callers can ask whether a narrower
 * part of the state differs. The hash uses only the editor.
 */
using System;
namespace NekoChord
{
    public class AppModel
    {
        public void SetInitialValue()
        {
            Keyboard.SetInitialValue();
            PlayInfo.SetInitialValue();
            Editor.SetInitialValue();
            VerificationSetting.SetInitialValue();
            ChordProperty.SetInitialValue();
            BasicSetting.SetInitialValue();
            ChordSetting.SetInitialValue();
            ProgressionSetting.SetInitialValue();
            ToneSetting.SetInitialValue();
        }

        /// <summary>
        /// Each field of the copy comes from that sub-model's own Clone, so those methods decide
        /// how deep the copy goes.
        /// </summary>
        public AppModel Clone()
        {
            return new AppModel()
            {
                Keyboard = Keyboard.Clone(),
                PlayInfo = PlayInfo.Clone(),
                Editor = Editor.Clone(),
                VerificationSetting = VerificationSetting.Clone(),
                ChordProperty = ChordProperty.Clone(),
                BasicSetting = BasicSetting.Clone(),
                ChordSetting = ChordSetting.Clone(),
                ProgressionSetting = ProgressionSetting.Clone(),
                ToneSetting = ToneSetting.Clone()
            };
        }

        /// <summary>
        /// Anything that is not an AppModel, including null, is unequal; otherwise all nine
        /// sub-models must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;

            var another = obj as AppModel;
            if (another == null) return false;

            return another.Keyboard.Equals(Keyboard) &&
                another.PlayInfo.Equals(PlayInfo) &&
                another.Editor.Equals(Editor) &&
                another.VerificationSetting.Equals(VerificationSetting) &&
                another.ChordProperty.Equals(ChordProperty) &&
                another.BasicSetting.Equals(BasicSetting) &&
                another.ChordSetting.Equals(ChordSetting) &&
                another.ProgressionSetting.Equals(ProgressionSetting) &&
                another.ToneSetting.Equals(ToneSetting);
        }

        /// <summary>
        /// Only what verification depends on is compared: the editor's verification content plus
        /// the verification and chord settings. The == is reference equality, since AppModel
        /// defines no operator, and target must not be null.
        /// </summary>
        public bool VerificationContentEquals(AppModel target)
        {
            if (this == target) return true;

            return target.Editor.VerificationContentEquals(Editor) &&
                target.VerificationSetting.Equals(VerificationSetting) &&
                target.ChordSetting.Equals(ChordSetting);
        }

        /// <summary>
        /// Only the editor's operation content decides; settings and playback state are ignored.
        /// </summary>
        public bool OperationContentEquals(AppModel target)
        {
            if (this == target) return true;

            return target.Editor.OperationContentEquals(Editor);
        }

        /// <summary>
        /// Equals requires equal editors, so hashing the editor alone gives equal models equal
        /// hashes; models that differ only in settings share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Editor.GetHashCode();
        }

        public KeyboardModel Keyboard = new KeyboardModel();
        public PlayInfoModel PlayInfo = new PlayInfoModel();
        public EditorModel Editor = new EditorModel();
        public VerificationSettingModel VerificationSetting = new VerificationSettingModel();
        public ChordPropertyModel ChordProperty = new ChordPropertyModel();
        public BasicSettingModel BasicSetting = new BasicSettingModel();
        public ChordSettingModel ChordSetting = new ChordSettingModel();
        public ProgressionSettingModel ProgressionSetting = new ProgressionSettingModel();
        public ToneSettingModel ToneSetting = new ToneSettingModel();
    }
}
