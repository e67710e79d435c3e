namespace NekoChord.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager のインスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NekoChord.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべてのリソース検索に対する現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string _11th {
            get {
                return ResourceManager.GetString("_11th", resourceCulture);
            }
        }
        
        public static string _12thNote {
            get {
                return ResourceManager.GetString("12thNote", resourceCulture);
            }
        }
        
        public static string _16thNote {
            get {
                return ResourceManager.GetString("16thNote", resourceCulture);
            }
        }
        
        public static string _24thNote {
            get {
                return ResourceManager.GetString("24thNote", resourceCulture);
            }
        }
        
        public static string _32ndNote {
            get {
                return ResourceManager.GetString("32ndNote", resourceCulture);
            }
        }
        
        public static string _3rd {
            get {
                return ResourceManager.GetString("_3rd", resourceCulture);
            }
        }
        
        public static string _48thNote {
            get {
                return ResourceManager.GetString("48thNote", resourceCulture);
            }
        }
        
        public static string _5th {
            get {
                return ResourceManager.GetString("_5th", resourceCulture);
            }
        }
        
        public static string _64thNote {
            get {
                return ResourceManager.GetString("64thNote", resourceCulture);
            }
        }
        
        public static string _7th {
            get {
                return ResourceManager.GetString("_7th", resourceCulture);
            }
        }
        
        public static string _8thNote {
            get {
                return ResourceManager.GetString("8thNote", resourceCulture);
            }
        }
        
        public static string _9th {
            get {
                return ResourceManager.GetString("_9th", resourceCulture);
            }
        }
        
        public static string AddBar {
            get {
                return ResourceManager.GetString("AddBar", resourceCulture);
            }
        }
        
        public static string AddComment {
            get {
                return ResourceManager.GetString("AddComment", resourceCulture);
            }
        }
        
        public static string Added {
            get {
                return ResourceManager.GetString("Added", resourceCulture);
            }
        }
        
        public static string AddTempo {
            get {
                return ResourceManager.GetString("AddTempo", resourceCulture);
            }
        }
        
        public static string AjdustGeneratedChord {
            get {
                return ResourceManager.GetString("AjdustGeneratedChord", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AllCandidateMode {
            get {
                return ResourceManager.GetString("AllCandidateMode", resourceCulture);
            }
        }
        
        public static string AllCandidates {
            get {
                return ResourceManager.GetString("AllCandidates", resourceCulture);
            }
        }
        
        public static string AllCombination {
            get {
                return ResourceManager.GetString("AllCombination", resourceCulture);
            }
        }
        
        public static string AllExportWindowTitle {
            get {
                return ResourceManager.GetString("AllExportWindowTitle", resourceCulture);
            }
        }
        
        public static string AllowOcturveJump {
            get {
                return ResourceManager.GetString("AllowOcturveJump", resourceCulture);
            }
        }
        
        public static string AnalysisCompleted {
            get {
                return ResourceManager.GetString("AnalysisCompleted", resourceCulture);
            }
        }
        
        public static string AnalyzingWave {
            get {
                return ResourceManager.GetString("AnalyzingWave", resourceCulture);
            }
        }
        
        public static string And {
            get {
                return ResourceManager.GetString("And", resourceCulture);
            }
        }
        
        public static string Append {
            get {
                return ResourceManager.GetString("Append", resourceCulture);
            }
        }
        
        public static string AppName {
            get {
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }
        
        public static string AppVersion {
            get {
                return ResourceManager.GetString("AppVersion", resourceCulture);
            }
        }
        
        public static string AudioFilter {
            get {
                return ResourceManager.GetString("AudioFilter", resourceCulture);
            }
        }
        
        public static string Auto {
            get {
                return ResourceManager.GetString("Auto", resourceCulture);
            }
        }
        
        public static string AutoAdjust {
            get {
                return ResourceManager.GetString("AutoAdjust", resourceCulture);
            }
        }
        
        public static string AvoidContinuousHidden {
            get {
                return ResourceManager.GetString("AvoidContinuousHidden", resourceCulture);
            }
        }
        
        public static string BarLength {
            get {
                return ResourceManager.GetString("BarLength", resourceCulture);
            }
        }
        
        public static string Basic {
            get {
                return ResourceManager.GetString("Basic", resourceCulture);
            }
        }
        
        public static string Beat {
            get {
                return ResourceManager.GetString("Beat", resourceCulture);
            }
        }
        
        public static string BeatChange {
            get {
                return ResourceManager.GetString("BeatChange", resourceCulture);
            }
        }
        
        public static string BeatRemove {
            get {
                return ResourceManager.GetString("BeatRemove", resourceCulture);
            }
        }
        
        public static string BeatSettingInfo {
            get {
                return ResourceManager.GetString("BeatSettingInfo", resourceCulture);
            }
        }
        
        public static string BeatSettingWindowTitle {
            get {
                return ResourceManager.GetString("BeatSettingWindowTitle", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CannotAddBar {
            get {
                return ResourceManager.GetString("CannotAddBar", resourceCulture);
            }
        }
        
        public static string CannotChangeLowestRootMode {
            get {
                return ResourceManager.GetString("CannotChangeLowestRootMode", resourceCulture);
            }
        }
        
        public static string CannotChangeSetting {
            get {
                return ResourceManager.GetString("CannotChangeSetting", resourceCulture);
            }
        }
        
        public static string CannotChangeVolume {
            get {
                return ResourceManager.GetString("CannotChangeVolume", resourceCulture);
            }
        }
        
        public static string CannotCreateSameChord {
            get {
                return ResourceManager.GetString("CannotCreateSameChord", resourceCulture);
            }
        }
        
        public static string CannotCreateSameProgression {
            get {
                return ResourceManager.GetString("CannotCreateSameProgression", resourceCulture);
            }
        }
        
        public static string CannotCreateWhilePlaying {
            get {
                return ResourceManager.GetString("CannotCreateWhilePlaying", resourceCulture);
            }
        }
        
        public static string CannotCut {
            get {
                return ResourceManager.GetString("CannotCut", resourceCulture);
            }
        }
        
        public static string CannotEdit {
            get {
                return ResourceManager.GetString("CannotEdit", resourceCulture);
            }
        }
        
        public static string CannotExit {
            get {
                return ResourceManager.GetString("CannotExit", resourceCulture);
            }
        }
        
        public static string CannotImport {
            get {
                return ResourceManager.GetString("CannotImport", resourceCulture);
            }
        }
        
        public static string CannotOpenWhilePlaying {
            get {
                return ResourceManager.GetString("CannotOpenWhilePlaying", resourceCulture);
            }
        }
        
        public static string CannotPaste {
            get {
                return ResourceManager.GetString("CannotPaste", resourceCulture);
            }
        }
        
        public static string CannotPlayDuplicate {
            get {
                return ResourceManager.GetString("CannotPlayDuplicate", resourceCulture);
            }
        }
        
        public static string CannotRedoWhilePlaying {
            get {
                return ResourceManager.GetString("CannotRedoWhilePlaying", resourceCulture);
            }
        }
        
        public static string CannotRemove {
            get {
                return ResourceManager.GetString("CannotRemove", resourceCulture);
            }
        }
        
        public static string CannotRewind {
            get {
                return ResourceManager.GetString("CannotRewind", resourceCulture);
            }
        }
        
        public static string CannotTestPlay {
            get {
                return ResourceManager.GetString("CannotTestPlay", resourceCulture);
            }
        }
        
        public static string CannotUndoWhilePlaying {
            get {
                return ResourceManager.GetString("CannotUndoWhilePlaying", resourceCulture);
            }
        }
        
        public static string CannotZoomIn {
            get {
                return ResourceManager.GetString("CannotZoomIn", resourceCulture);
            }
        }
        
        public static string CannotZoomOut {
            get {
                return ResourceManager.GetString("CannotZoomOut", resourceCulture);
            }
        }
        
        public static string ChangeFolder {
            get {
                return ResourceManager.GetString("ChangeFolder", resourceCulture);
            }
        }
        
        public static string CheckConsecutive5th {
            get {
                return ResourceManager.GetString("CheckConsecutive5th", resourceCulture);
            }
        }
        
        public static string CheckConsecutiveOctave {
            get {
                return ResourceManager.GetString("CheckConsecutiveOctave", resourceCulture);
            }
        }
        
        public static string CheckDissonance {
            get {
                return ResourceManager.GetString("CheckDissonance", resourceCulture);
            }
        }
        
        public static string CheckHidden5th {
            get {
                return ResourceManager.GetString("CheckHidden5th", resourceCulture);
            }
        }
        
        public static string CheckHiddenOctave {
            get {
                return ResourceManager.GetString("CheckHiddenOctave", resourceCulture);
            }
        }
        
        public static string CheckKey {
            get {
                return ResourceManager.GetString("CheckKey", resourceCulture);
            }
        }
        
        public static string ChooseSaveDest {
            get {
                return ResourceManager.GetString("ChooseSaveDest", resourceCulture);
            }
        }
        
        public static string Chord {
            get {
                return ResourceManager.GetString("Chord", resourceCulture);
            }
        }
        
        public static string Chord1 {
            get {
                return ResourceManager.GetString("Chord1", resourceCulture);
            }
        }
        
        public static string Chord1Key {
            get {
                return ResourceManager.GetString("Chord1Key", resourceCulture);
            }
        }
        
        public static string Chord2 {
            get {
                return ResourceManager.GetString("Chord2", resourceCulture);
            }
        }
        
        public static string Chord2Key {
            get {
                return ResourceManager.GetString("Chord2Key", resourceCulture);
            }
        }
        
        public static string Chord3Key {
            get {
                return ResourceManager.GetString("Chord3Key", resourceCulture);
            }
        }
        
        public static string Chord4Key {
            get {
                return ResourceManager.GetString("Chord4Key", resourceCulture);
            }
        }
        
        public static string Chord5Key {
            get {
                return ResourceManager.GetString("Chord5Key", resourceCulture);
            }
        }
        
        public static string Chord6Key {
            get {
                return ResourceManager.GetString("Chord6Key", resourceCulture);
            }
        }
        
        public static string Chord7Key {
            get {
                return ResourceManager.GetString("Chord7Key", resourceCulture);
            }
        }
        
        public static string ChordAlreadyKnown {
            get {
                return ResourceManager.GetString("ChordAlreadyKnown", resourceCulture);
            }
        }
        
        public static string ChordDefinition {
            get {
                return ResourceManager.GetString("ChordDefinition", resourceCulture);
            }
        }
        
        public static string ChordInfo {
            get {
                return ResourceManager.GetString("ChordInfo", resourceCulture);
            }
        }
        
        public static string ChordLearned {
            get {
                return ResourceManager.GetString("ChordLearned", resourceCulture);
            }
        }
        
        public static string ChordProgression {
            get {
                return ResourceManager.GetString("ChordProgression", resourceCulture);
            }
        }
        
        public static string ChordProperty {
            get {
                return ResourceManager.GetString("ChordProperty", resourceCulture);
            }
        }
        
        public static string ChordSearchWindowTitle {
            get {
                return ResourceManager.GetString("ChordSearchWindowTitle", resourceCulture);
            }
        }
        
        public static string ChordSelectionWindowTitle {
            get {
                return ResourceManager.GetString("ChordSelectionWindowTitle", resourceCulture);
            }
        }
        
        public static string Chorus {
            get {
                return ResourceManager.GetString("Chorus", resourceCulture);
            }
        }
        
        public static string ChorusGenerateWindowTitle {
            get {
                return ResourceManager.GetString("ChorusGenerateWindowTitle", resourceCulture);
            }
        }
        
        public static string ChoseFile {
            get {
                return ResourceManager.GetString("ChoseFile", resourceCulture);
            }
        }
        
        public static string ClipboardOpenError {
            get {
                return ResourceManager.GetString("ClipboardOpenError", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }
        
        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        public static string CommentChange {
            get {
                return ResourceManager.GetString("CommentChange", resourceCulture);
            }
        }
        
        public static string CommentSettingWindowTitle {
            get {
                return ResourceManager.GetString("CommentSettingWindowTitle", resourceCulture);
            }
        }
        
        public static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }
        
        public static string CompositionWindowTitle {
            get {
                return ResourceManager.GetString("CompositionWindowTitle", resourceCulture);
            }
        }
        
        public static string CompositionWizard {
            get {
                return ResourceManager.GetString("CompositionWizard", resourceCulture);
            }
        }
        
        public static string Confirmation {
            get {
                return ResourceManager.GetString("Confirmation", resourceCulture);
            }
        }
        
        public static string ConfirmationInfo {
            get {
                return ResourceManager.GetString("ConfirmationInfo", resourceCulture);
            }
        }
        
        public static string ConsiderOcturveDifference {
            get {
                return ResourceManager.GetString("ConsiderOcturveDifference", resourceCulture);
            }
        }
        
        public static string Continuous5WithNext {
            get {
                return ResourceManager.GetString("Continuous5WithNext", resourceCulture);
            }
        }
        
        public static string Continuous5WithPrevious {
            get {
                return ResourceManager.GetString("Continuous5WithPrevious", resourceCulture);
            }
        }
        
        public static string Continuous8WithNext {
            get {
                return ResourceManager.GetString("Continuous8WithNext", resourceCulture);
            }
        }
        
        public static string Continuous8WithPrevious {
            get {
                return ResourceManager.GetString("Continuous8WithPrevious", resourceCulture);
            }
        }
        
        public static string CopyNote {
            get {
                return ResourceManager.GetString("CopyNote", resourceCulture);
            }
        }
        
        public static string CountChanged {
            get {
                return ResourceManager.GetString("CountChanged", resourceCulture);
            }
        }
        
        public static string CsvFilter {
            get {
                return ResourceManager.GetString("CsvFilter", resourceCulture);
            }
        }
        
        public static string CutNote {
            get {
                return ResourceManager.GetString("CutNote", resourceCulture);
            }
        }
        
        public static string DecayCurve {
            get {
                return ResourceManager.GetString("DecayCurve", resourceCulture);
            }
        }
        
        public static string DecayCurveOnly {
            get {
                return ResourceManager.GetString("DecayCurveOnly", resourceCulture);
            }
        }
        
        public static string DefaultInstrument {
            get {
                return ResourceManager.GetString("DefaultInstrument", resourceCulture);
            }
        }
        
        public static string DefaultVolume {
            get {
                return ResourceManager.GetString("DefaultVolume", resourceCulture);
            }
        }
        
        public static string DepositionMode {
            get {
                return ResourceManager.GetString("DepositionMode", resourceCulture);
            }
        }
        
        public static string DeselectAll {
            get {
                return ResourceManager.GetString("DeselectAll", resourceCulture);
            }
        }
        
        public static string DiffCheck {
            get {
                return ResourceManager.GetString("DiffCheck", resourceCulture);
            }
        }
        
        public static string DisableMode {
            get {
                return ResourceManager.GetString("DisableMode", resourceCulture);
            }
        }
        
        public static string DisplayFavoriteOnly {
            get {
                return ResourceManager.GetString("DisplayFavoriteOnly", resourceCulture);
            }
        }
        
        public static string DisplayRange {
            get {
                return ResourceManager.GetString("DisplayRange", resourceCulture);
            }
        }
        
        public static string DisplayStartPosition {
            get {
                return ResourceManager.GetString("DisplayStartPosition", resourceCulture);
            }
        }
        
        public static string DisposeQuestionNew {
            get {
                return ResourceManager.GetString("DisposeQuestionNew", resourceCulture);
            }
        }
        
        public static string DisposeQuestionOpen {
            get {
                return ResourceManager.GetString("DisposeQuestionOpen", resourceCulture);
            }
        }
        
        public static string Dissonance {
            get {
                return ResourceManager.GetString("Dissonance", resourceCulture);
            }
        }
        
        public static string DissonanceVerificationOff {
            get {
                return ResourceManager.GetString("DissonanceVerificationOff", resourceCulture);
            }
        }
        
        public static string DissonanceVerificationOn {
            get {
                return ResourceManager.GetString("DissonanceVerificationOn", resourceCulture);
            }
        }
        
        public static string DlsFolder {
            get {
                return ResourceManager.GetString("DlsFolder", resourceCulture);
            }
        }
        
        public static string DlsLoadFailure {
            get {
                return ResourceManager.GetString("DlsLoadFailure", resourceCulture);
            }
        }
        
        public static string Dominant {
            get {
                return ResourceManager.GetString("Dominant", resourceCulture);
            }
        }
        
        public static string Dotted16thNote {
            get {
                return ResourceManager.GetString("Dotted16thNote", resourceCulture);
            }
        }
        
        public static string Dotted32ndNote {
            get {
                return ResourceManager.GetString("Dotted32ndNote", resourceCulture);
            }
        }
        
        public static string Dotted64thNote {
            get {
                return ResourceManager.GetString("Dotted64thNote", resourceCulture);
            }
        }
        
        public static string Dotted8thNote {
            get {
                return ResourceManager.GetString("Dotted8thNote", resourceCulture);
            }
        }
        
        public static string DottedHalfNote {
            get {
                return ResourceManager.GetString("DottedHalfNote", resourceCulture);
            }
        }
        
        public static string DottedQuarterNote {
            get {
                return ResourceManager.GetString("DottedQuarterNote", resourceCulture);
            }
        }
        
        public static string DottedWholeNote {
            get {
                return ResourceManager.GetString("DottedWholeNote", resourceCulture);
            }
        }
        
        public static string EchoDelay {
            get {
                return ResourceManager.GetString("EchoDelay", resourceCulture);
            }
        }
        
        public static string EchoSettingWindowTitle {
            get {
                return ResourceManager.GetString("EchoSettingWindowTitle", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string ExceptionWindowTitle {
            get {
                return ResourceManager.GetString("ExceptionWindowTitle", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        public static string ExportCompleted {
            get {
                return ResourceManager.GetString("ExportCompleted", resourceCulture);
            }
        }
        
        public static string ExportMml {
            get {
                return ResourceManager.GetString("ExportMml", resourceCulture);
            }
        }
        
        public static string ExportSourceNotSelected {
            get {
                return ResourceManager.GetString("ExportSourceNotSelected", resourceCulture);
            }
        }
        
        public static string ExportTone {
            get {
                return ResourceManager.GetString("ExportTone", resourceCulture);
            }
        }
        
        public static string FailureConvertVersion {
            get {
                return ResourceManager.GetString("FailureConvertVersion", resourceCulture);
            }
        }
        
        public static string FatalError {
            get {
                return ResourceManager.GetString("FatalError", resourceCulture);
            }
        }
        
        public static string Favorite {
            get {
                return ResourceManager.GetString("Favorite", resourceCulture);
            }
        }
        
        public static string FavoritePreferentially {
            get {
                return ResourceManager.GetString("FavoritePreferentially", resourceCulture);
            }
        }
        
        public static string FileBroken {
            get {
                return ResourceManager.GetString("FileBroken", resourceCulture);
            }
        }
        
        public static string FileOpened {
            get {
                return ResourceManager.GetString("FileOpened", resourceCulture);
            }
        }
        
        public static string ForceGenerateQuestion {
            get {
                return ResourceManager.GetString("ForceGenerateQuestion", resourceCulture);
            }
        }
        
        public static string FormatSettingInfo {
            get {
                return ResourceManager.GetString("FormatSettingInfo", resourceCulture);
            }
        }
        
        public static string FrequencyRatio {
            get {
                return ResourceManager.GetString("FrequencyRatio", resourceCulture);
            }
        }
        
        public static string FrequencyRatio1 {
            get {
                return ResourceManager.GetString("FrequencyRatio1", resourceCulture);
            }
        }
        
        public static string FrequencyRatio2 {
            get {
                return ResourceManager.GetString("FrequencyRatio2", resourceCulture);
            }
        }
        
        public static string FrequencyRatio3 {
            get {
                return ResourceManager.GetString("FrequencyRatio3", resourceCulture);
            }
        }
        
        public static string FrequencyRatio4 {
            get {
                return ResourceManager.GetString("FrequencyRatio4", resourceCulture);
            }
        }
        
        public static string FrequencyRatio5 {
            get {
                return ResourceManager.GetString("FrequencyRatio5", resourceCulture);
            }
        }
        
        public static string FunctionSearchWindowTitle {
            get {
                return ResourceManager.GetString("FunctionSearchWindowTitle", resourceCulture);
            }
        }
        
        public static string GenerateChordAsHighest {
            get {
                return ResourceManager.GetString("GenerateChordAsHighest", resourceCulture);
            }
        }
        
        public static string GenerateChordAsLowest {
            get {
                return ResourceManager.GetString("GenerateChordAsLowest", resourceCulture);
            }
        }
        
        public static string GenerateChorus {
            get {
                return ResourceManager.GetString("GenerateChorus", resourceCulture);
            }
        }
        
        public static string GenerateEcho {
            get {
                return ResourceManager.GetString("GenerateEcho", resourceCulture);
            }
        }
        
        public static string GenerateMelody {
            get {
                return ResourceManager.GetString("GenerateMelody", resourceCulture);
            }
        }
        
        public static string GenerateRoot {
            get {
                return ResourceManager.GetString("GenerateRoot", resourceCulture);
            }
        }
        
        public static string GenerateSustain {
            get {
                return ResourceManager.GetString("GenerateSustain", resourceCulture);
            }
        }
        
        public static string HalfNote {
            get {
                return ResourceManager.GetString("HalfNote", resourceCulture);
            }
        }
        
        public static string HelpNotice {
            get {
                return ResourceManager.GetString("HelpNotice", resourceCulture);
            }
        }
        
        public static string HelpWindowTitle {
            get {
                return ResourceManager.GetString("HelpWindowTitle", resourceCulture);
            }
        }
        
        public static string Hidden5WithNext {
            get {
                return ResourceManager.GetString("Hidden5WithNext", resourceCulture);
            }
        }
        
        public static string Hidden5WithPrevious {
            get {
                return ResourceManager.GetString("Hidden5WithPrevious", resourceCulture);
            }
        }
        
        public static string Hidden8WithNext {
            get {
                return ResourceManager.GetString("Hidden8WithNext", resourceCulture);
            }
        }
        
        public static string Hidden8WithPrevious {
            get {
                return ResourceManager.GetString("Hidden8WithPrevious", resourceCulture);
            }
        }
        
        public static string IgnoreAndContinue {
            get {
                return ResourceManager.GetString("IgnoreAndContinue", resourceCulture);
            }
        }
        
        public static string IgnoreChordBelow {
            get {
                return ResourceManager.GetString("IgnoreChordBelow", resourceCulture);
            }
        }
        
        public static string IgnoreNotesBelow {
            get {
                return ResourceManager.GetString("IgnoreNotesBelow", resourceCulture);
            }
        }
        
        public static string IgnorePartsBelow {
            get {
                return ResourceManager.GetString("IgnorePartsBelow", resourceCulture);
            }
        }
        
        public static string ImportExecuted {
            get {
                return ResourceManager.GetString("ImportExecuted", resourceCulture);
            }
        }
        
        public static string ImportMethod {
            get {
                return ResourceManager.GetString("ImportMethod", resourceCulture);
            }
        }
        
        public static string ImportMml {
            get {
                return ResourceManager.GetString("ImportMml", resourceCulture);
            }
        }
        
        public static string ImportSetting {
            get {
                return ResourceManager.GetString("ImportSetting", resourceCulture);
            }
        }
        
        public static string ImportWindowTitle {
            get {
                return ResourceManager.GetString("ImportWindowTitle", resourceCulture);
            }
        }
        
        public static string IncreaseAndDecrease {
            get {
                return ResourceManager.GetString("IncreaseAndDecrease", resourceCulture);
            }
        }
        
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        public static string Instrument {
            get {
                return ResourceManager.GetString("Instrument", resourceCulture);
            }
        }
        
        public static string InstrumentSetting {
            get {
                return ResourceManager.GetString("InstrumentSetting", resourceCulture);
            }
        }
        
        public static string IntersectMode {
            get {
                return ResourceManager.GetString("IntersectMode", resourceCulture);
            }
        }
        
        public static string Interval {
            get {
                return ResourceManager.GetString("Interval", resourceCulture);
            }
        }
        
        public static string InvalidNoteLength {
            get {
                return ResourceManager.GetString("InvalidNoteLength", resourceCulture);
            }
        }
        
        public static string IsNotConsonance {
            get {
                return ResourceManager.GetString("IsNotConsonance", resourceCulture);
            }
        }
        
        public static string IsNotStackedChordOf {
            get {
                return ResourceManager.GetString("IsNotStackedChordOf", resourceCulture);
            }
        }
        
        public static string Key {
            get {
                return ResourceManager.GetString("Key", resourceCulture);
            }
        }
        
        public static string KeyA {
            get {
                return ResourceManager.GetString("KeyA", resourceCulture);
            }
        }
        
        public static string KeyAInOct4 {
            get {
                return ResourceManager.GetString("KeyAInOct4", resourceCulture);
            }
        }
        
        public static string KeyASharp {
            get {
                return ResourceManager.GetString("KeyASharp", resourceCulture);
            }
        }
        
        public static string KeyASharpInOct4 {
            get {
                return ResourceManager.GetString("KeyASharpInOct4", resourceCulture);
            }
        }
        
        public static string KeyB {
            get {
                return ResourceManager.GetString("KeyB", resourceCulture);
            }
        }
        
        public static string KeyBInOct4 {
            get {
                return ResourceManager.GetString("KeyBInOct4", resourceCulture);
            }
        }
        
        public static string KeyC {
            get {
                return ResourceManager.GetString("KeyC", resourceCulture);
            }
        }
        
        public static string KeyCInOct4 {
            get {
                return ResourceManager.GetString("KeyCInOct4", resourceCulture);
            }
        }
        
        public static string KeyCSharp {
            get {
                return ResourceManager.GetString("KeyCSharp", resourceCulture);
            }
        }
        
        public static string KeyCSharpInOct4 {
            get {
                return ResourceManager.GetString("KeyCSharpInOct4", resourceCulture);
            }
        }
        
        public static string KeyD {
            get {
                return ResourceManager.GetString("KeyD", resourceCulture);
            }
        }
        
        public static string KeyDetection {
            get {
                return ResourceManager.GetString("KeyDetection", resourceCulture);
            }
        }
        
        public static string KeyDInOct4 {
            get {
                return ResourceManager.GetString("KeyDInOct4", resourceCulture);
            }
        }
        
        public static string KeyDSharp {
            get {
                return ResourceManager.GetString("KeyDSharp", resourceCulture);
            }
        }
        
        public static string KeyDSharpInOct4 {
            get {
                return ResourceManager.GetString("KeyDSharpInOct4", resourceCulture);
            }
        }
        
        public static string KeyE {
            get {
                return ResourceManager.GetString("KeyE", resourceCulture);
            }
        }
        
        public static string KeyEInOct4 {
            get {
                return ResourceManager.GetString("KeyEInOct4", resourceCulture);
            }
        }
        
        public static string KeyF {
            get {
                return ResourceManager.GetString("KeyF", resourceCulture);
            }
        }
        
        public static string KeyFInOct4 {
            get {
                return ResourceManager.GetString("KeyFInOct4", resourceCulture);
            }
        }
        
        public static string KeyFSharp {
            get {
                return ResourceManager.GetString("KeyFSharp", resourceCulture);
            }
        }
        
        public static string KeyFSharpInOct4 {
            get {
                return ResourceManager.GetString("KeyFSharpInOct4", resourceCulture);
            }
        }
        
        public static string KeyG {
            get {
                return ResourceManager.GetString("KeyG", resourceCulture);
            }
        }
        
        public static string KeyGInOct4 {
            get {
                return ResourceManager.GetString("KeyGInOct4", resourceCulture);
            }
        }
        
        public static string KeyGSharp {
            get {
                return ResourceManager.GetString("KeyGSharp", resourceCulture);
            }
        }
        
        public static string KeyGSharpInOct4 {
            get {
                return ResourceManager.GetString("KeyGSharpInOct4", resourceCulture);
            }
        }
        
        public static string KeyMustBeC {
            get {
                return ResourceManager.GetString("KeyMustBeC", resourceCulture);
            }
        }
        
        public static string Keynote {
            get {
                return ResourceManager.GetString("Keynote", resourceCulture);
            }
        }
        
        public static string KeynoteAndOvertones {
            get {
                return ResourceManager.GetString("KeynoteAndOvertones", resourceCulture);
            }
        }
        
        public static string LearnChord {
            get {
                return ResourceManager.GetString("LearnChord", resourceCulture);
            }
        }
        
        public static string LearnProgression {
            get {
                return ResourceManager.GetString("LearnProgression", resourceCulture);
            }
        }
        
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        public static string LengthInfo {
            get {
                return ResourceManager.GetString("LengthInfo", resourceCulture);
            }
        }
        
        public static string Loaded {
            get {
                return ResourceManager.GetString("Loaded", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string Loudness {
            get {
                return ResourceManager.GetString("Loudness", resourceCulture);
            }
        }
        
        public static string Lower {
            get {
                return ResourceManager.GetString("Lower", resourceCulture);
            }
        }
        
        public static string MainWindowTitle {
            get {
                return ResourceManager.GetString("MainWindowTitle", resourceCulture);
            }
        }
        
        public static string Major {
            get {
                return ResourceManager.GetString("Major", resourceCulture);
            }
        }
        
        public static string ManualSoundSource {
            get {
                return ResourceManager.GetString("ManualSoundSource", resourceCulture);
            }
        }
        
        public static string Melody {
            get {
                return ResourceManager.GetString("Melody", resourceCulture);
            }
        }
        
        public static string Minor {
            get {
                return ResourceManager.GetString("Minor", resourceCulture);
            }
        }
        
        public static string MmiOverwriteWarn {
            get {
                return ResourceManager.GetString("MmiOverwriteWarn", resourceCulture);
            }
        }
        
        public static string MmlNotExist {
            get {
                return ResourceManager.GetString("MmlNotExist", resourceCulture);
            }
        }
        
        public static string Modified {
            get {
                return ResourceManager.GetString("Modified", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NewChord {
            get {
                return ResourceManager.GetString("NewChord", resourceCulture);
            }
        }
        
        public static string NewChordLower {
            get {
                return ResourceManager.GetString("NewChordLower", resourceCulture);
            }
        }
        
        public static string NewDocument {
            get {
                return ResourceManager.GetString("NewDocument", resourceCulture);
            }
        }
        
        public static string Newed {
            get {
                return ResourceManager.GetString("Newed", resourceCulture);
            }
        }
        
        public static string NewPart {
            get {
                return ResourceManager.GetString("NewPart", resourceCulture);
            }
        }
        
        public static string NewProgression {
            get {
                return ResourceManager.GetString("NewProgression", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string NoteAutoFix {
            get {
                return ResourceManager.GetString("NoteAutoFix", resourceCulture);
            }
        }
        
        public static string NoteCopied {
            get {
                return ResourceManager.GetString("NoteCopied", resourceCulture);
            }
        }
        
        public static string NoteCut {
            get {
                return ResourceManager.GetString("NoteCut", resourceCulture);
            }
        }
        
        public static string NoteLength {
            get {
                return ResourceManager.GetString("NoteLength", resourceCulture);
            }
        }
        
        public static string NotePasted {
            get {
                return ResourceManager.GetString("NotePasted", resourceCulture);
            }
        }
        
        public static string NoteRemoved {
            get {
                return ResourceManager.GetString("NoteRemoved", resourceCulture);
            }
        }
        
        public static string NothingCopied {
            get {
                return ResourceManager.GetString("NothingCopied", resourceCulture);
            }
        }
        
        public static string NothingSelected {
            get {
                return ResourceManager.GetString("NothingSelected", resourceCulture);
            }
        }
        
        public static string NoticeAllPossibleChords {
            get {
                return ResourceManager.GetString("NoticeAllPossibleChords", resourceCulture);
            }
        }
        
        public static string NoticeDisableMode {
            get {
                return ResourceManager.GetString("NoticeDisableMode", resourceCulture);
            }
        }
        
        public static string NoticeIntersectionMode {
            get {
                return ResourceManager.GetString("NoticeIntersectionMode", resourceCulture);
            }
        }
        
        public static string NoticeStackedChordMode {
            get {
                return ResourceManager.GetString("NoticeStackedChordMode", resourceCulture);
            }
        }
        
        public static string NotSavedWarn {
            get {
                return ResourceManager.GetString("NotSavedWarn", resourceCulture);
            }
        }
        
        public static string NotSupportedVersion {
            get {
                return ResourceManager.GetString("NotSupportedVersion", resourceCulture);
            }
        }
        
        public static string NumBars {
            get {
                return ResourceManager.GetString("NumBars", resourceCulture);
            }
        }
        
        public static string Of {
            get {
                return ResourceManager.GetString("Of", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string OnePart {
            get {
                return ResourceManager.GetString("OnePart", resourceCulture);
            }
        }
        
        public static string OnePartInfo {
            get {
                return ResourceManager.GetString("OnePartInfo", resourceCulture);
            }
        }
        
        public static string OpenDocument {
            get {
                return ResourceManager.GetString("OpenDocument", resourceCulture);
            }
        }
        
        public static string OperationCanceled {
            get {
                return ResourceManager.GetString("OperationCanceled", resourceCulture);
            }
        }
        
        public static string OutOfKey {
            get {
                return ResourceManager.GetString("OutOfKey", resourceCulture);
            }
        }
        
        public static string Overtone10th {
            get {
                return ResourceManager.GetString("Overtone10th", resourceCulture);
            }
        }
        
        public static string Overtone2nd {
            get {
                return ResourceManager.GetString("Overtone2nd", resourceCulture);
            }
        }
        
        public static string Overtone3rd {
            get {
                return ResourceManager.GetString("Overtone3rd", resourceCulture);
            }
        }
        
        public static string Overtone4th {
            get {
                return ResourceManager.GetString("Overtone4th", resourceCulture);
            }
        }
        
        public static string Overtone5th {
            get {
                return ResourceManager.GetString("Overtone5th", resourceCulture);
            }
        }
        
        public static string Overtone6th {
            get {
                return ResourceManager.GetString("Overtone6th", resourceCulture);
            }
        }
        
        public static string Overtone7th {
            get {
                return ResourceManager.GetString("Overtone7th", resourceCulture);
            }
        }
        
        public static string Overtone8th {
            get {
                return ResourceManager.GetString("Overtone8th", resourceCulture);
            }
        }
        
        public static string Overtone9th {
            get {
                return ResourceManager.GetString("Overtone9th", resourceCulture);
            }
        }
        
        public static string OvertonesOnly {
            get {
                return ResourceManager.GetString("OvertonesOnly", resourceCulture);
            }
        }
        
        public static string Overwrite {
            get {
                return ResourceManager.GetString("Overwrite", resourceCulture);
            }
        }
        
        public static string Overwritten {
            get {
                return ResourceManager.GetString("Overwritten", resourceCulture);
            }
        }
        
        public static string Part {
            get {
                return ResourceManager.GetString("Part", resourceCulture);
            }
        }
        
        public static string PartAddWindowTitle {
            get {
                return ResourceManager.GetString("PartAddWindowTitle", resourceCulture);
            }
        }
        
        public static string PartChange {
            get {
                return ResourceManager.GetString("PartChange", resourceCulture);
            }
        }
        
        public static string PartSelectionWindowTitle {
            get {
                return ResourceManager.GetString("PartSelectionWindowTitle", resourceCulture);
            }
        }
        
        public static string PasteNote {
            get {
                return ResourceManager.GetString("PasteNote", resourceCulture);
            }
        }
        
        public static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        public static string PerPart {
            get {
                return ResourceManager.GetString("PerPart", resourceCulture);
            }
        }
        
        public static string PerTrack {
            get {
                return ResourceManager.GetString("PerTrack", resourceCulture);
            }
        }
        
        public static string Play {
            get {
                return ResourceManager.GetString("Play", resourceCulture);
            }
        }
        
        public static string Popular {
            get {
                return ResourceManager.GetString("Popular", resourceCulture);
            }
        }
        
        public static string PopularInfo {
            get {
                return ResourceManager.GetString("PopularInfo", resourceCulture);
            }
        }
        
        public static string PreChorus {
            get {
                return ResourceManager.GetString("PreChorus", resourceCulture);
            }
        }
        
        public static string Previous {
            get {
                return ResourceManager.GetString("Previous", resourceCulture);
            }
        }
        
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        public static string ProgressionAlreadyKnown {
            get {
                return ResourceManager.GetString("ProgressionAlreadyKnown", resourceCulture);
            }
        }
        
        public static string ProgressionLearned {
            get {
                return ResourceManager.GetString("ProgressionLearned", resourceCulture);
            }
        }
        
        public static string ProgressionPattern {
            get {
                return ResourceManager.GetString("ProgressionPattern", resourceCulture);
            }
        }
        
        public static string ProgressionPlay {
            get {
                return ResourceManager.GetString("ProgressionPlay", resourceCulture);
            }
        }
        
        public static string ProgressionRemove {
            get {
                return ResourceManager.GetString("ProgressionRemove", resourceCulture);
            }
        }
        
        public static string ProgressionStop {
            get {
                return ResourceManager.GetString("ProgressionStop", resourceCulture);
            }
        }
        
        public static string QuarterNote {
            get {
                return ResourceManager.GetString("QuarterNote", resourceCulture);
            }
        }
        
        public static string Question {
            get {
                return ResourceManager.GetString("Question", resourceCulture);
            }
        }
        
        public static string RatioCalculationError {
            get {
                return ResourceManager.GetString("RatioCalculationError", resourceCulture);
            }
        }
        
        public static string ReadableFormats {
            get {
                return ResourceManager.GetString("ReadableFormats", resourceCulture);
            }
        }
        
        public static string RecognizeLowerChord {
            get {
                return ResourceManager.GetString("RecognizeLowerChord", resourceCulture);
            }
        }
        
        public static string RecognizeLowerChordOff {
            get {
                return ResourceManager.GetString("RecognizeLowerChordOff", resourceCulture);
            }
        }
        
        public static string RecognizeLowerChordOn {
            get {
                return ResourceManager.GetString("RecognizeLowerChordOn", resourceCulture);
            }
        }
        
        public static string Redo {
            get {
                return ResourceManager.GetString("Redo", resourceCulture);
            }
        }
        
        public static string RedoExecuted {
            get {
                return ResourceManager.GetString("RedoExecuted", resourceCulture);
            }
        }
        
        public static string RedoLimitOver {
            get {
                return ResourceManager.GetString("RedoLimitOver", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemoveBar {
            get {
                return ResourceManager.GetString("RemoveBar", resourceCulture);
            }
        }
        
        public static string Removed {
            get {
                return ResourceManager.GetString("Removed", resourceCulture);
            }
        }
        
        public static string RemoveNote {
            get {
                return ResourceManager.GetString("RemoveNote", resourceCulture);
            }
        }
        
        public static string Replaced {
            get {
                return ResourceManager.GetString("Replaced", resourceCulture);
            }
        }
        
        public static string RestoreBackup {
            get {
                return ResourceManager.GetString("RestoreBackup", resourceCulture);
            }
        }
        
        public static string Rewind {
            get {
                return ResourceManager.GetString("Rewind", resourceCulture);
            }
        }
        
        public static string Rondo {
            get {
                return ResourceManager.GetString("Rondo", resourceCulture);
            }
        }
        
        public static string RondoInfo {
            get {
                return ResourceManager.GetString("RondoInfo", resourceCulture);
            }
        }
        
        public static string Root {
            get {
                return ResourceManager.GetString("Root", resourceCulture);
            }
        }
        
        public static string Sabi {
            get {
                return ResourceManager.GetString("Sabi", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveAndClose {
            get {
                return ResourceManager.GetString("SaveAndClose", resourceCulture);
            }
        }
        
        public static string SaveAs {
            get {
                return ResourceManager.GetString("SaveAs", resourceCulture);
            }
        }
        
        public static string Saved {
            get {
                return ResourceManager.GetString("Saved", resourceCulture);
            }
        }
        
        public static string SearchChord {
            get {
                return ResourceManager.GetString("SearchChord", resourceCulture);
            }
        }
        
        public static string SearchDominant {
            get {
                return ResourceManager.GetString("SearchDominant", resourceCulture);
            }
        }
        
        public static string SearchSubdominant {
            get {
                return ResourceManager.GetString("SearchSubdominant", resourceCulture);
            }
        }
        
        public static string SearchTonic {
            get {
                return ResourceManager.GetString("SearchTonic", resourceCulture);
            }
        }
        
        public static string SelectAfter {
            get {
                return ResourceManager.GetString("SelectAfter", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SelectBefore {
            get {
                return ResourceManager.GetString("SelectBefore", resourceCulture);
            }
        }
        
        public static string SelectDlsFolder {
            get {
                return ResourceManager.GetString("SelectDlsFolder", resourceCulture);
            }
        }
        
        public static string SelectInstallFolder {
            get {
                return ResourceManager.GetString("SelectInstallFolder", resourceCulture);
            }
        }
        
        public static string SelectMelodyNote {
            get {
                return ResourceManager.GetString("SelectMelodyNote", resourceCulture);
            }
        }
        
        public static string SelectNotesInPart {
            get {
                return ResourceManager.GetString("SelectNotesInPart", resourceCulture);
            }
        }
        
        public static string SelectPart {
            get {
                return ResourceManager.GetString("SelectPart", resourceCulture);
            }
        }
        
        public static string SelectPartToGenerate {
            get {
                return ResourceManager.GetString("SelectPartToGenerate", resourceCulture);
            }
        }
        
        public static string SelectRootNote {
            get {
                return ResourceManager.GetString("SelectRootNote", resourceCulture);
            }
        }
        
        public static string SelectWaveFile {
            get {
                return ResourceManager.GetString("SelectWaveFile", resourceCulture);
            }
        }
        
        public static string SettingWindowTitle {
            get {
                return ResourceManager.GetString("SettingWindowTitle", resourceCulture);
            }
        }
        
        public static string ShiftDown {
            get {
                return ResourceManager.GetString("ShiftDown", resourceCulture);
            }
        }
        
        public static string ShiftUp {
            get {
                return ResourceManager.GetString("ShiftUp", resourceCulture);
            }
        }
        
        public static string ShowSetting {
            get {
                return ResourceManager.GetString("ShowSetting", resourceCulture);
            }
        }
        
        public static string SongFormat {
            get {
                return ResourceManager.GetString("SongFormat", resourceCulture);
            }
        }
        
        public static string StackedChord {
            get {
                return ResourceManager.GetString("StackedChord", resourceCulture);
            }
        }
        
        public static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        public static string SubDominant {
            get {
                return ResourceManager.GetString("SubDominant", resourceCulture);
            }
        }
        
        public static string SupportedFileFilters {
            get {
                return ResourceManager.GetString("SupportedFileFilters", resourceCulture);
            }
        }
        
        public static string SystemMessage {
            get {
                return ResourceManager.GetString("SystemMessage", resourceCulture);
            }
        }
        
        public static string TaskWindowTitle {
            get {
                return ResourceManager.GetString("TaskWindowTitle", resourceCulture);
            }
        }
        
        public static string Tempo {
            get {
                return ResourceManager.GetString("Tempo", resourceCulture);
            }
        }
        
        public static string TempoAllChange {
            get {
                return ResourceManager.GetString("TempoAllChange", resourceCulture);
            }
        }
        
        public static string TempoAllChangeWindowTitle {
            get {
                return ResourceManager.GetString("TempoAllChangeWindowTitle", resourceCulture);
            }
        }
        
        public static string TempoChange {
            get {
                return ResourceManager.GetString("TempoChange", resourceCulture);
            }
        }
        
        public static string TempoDuplicated {
            get {
                return ResourceManager.GetString("TempoDuplicated", resourceCulture);
            }
        }
        
        public static string TempoIgnoreWarn {
            get {
                return ResourceManager.GetString("TempoIgnoreWarn", resourceCulture);
            }
        }
        
        public static string TempoInputWindowTitle {
            get {
                return ResourceManager.GetString("TempoInputWindowTitle", resourceCulture);
            }
        }
        
        public static string TestPlay {
            get {
                return ResourceManager.GetString("TestPlay", resourceCulture);
            }
        }
        
        public static string ThisFileIsOld {
            get {
                return ResourceManager.GetString("ThisFileIsOld", resourceCulture);
            }
        }
        
        public static string ThreePart {
            get {
                return ResourceManager.GetString("ThreePart", resourceCulture);
            }
        }
        
        public static string ThreePartInfo {
            get {
                return ResourceManager.GetString("ThreePartInfo", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string Tone {
            get {
                return ResourceManager.GetString("Tone", resourceCulture);
            }
        }
        
        public static string Tonic {
            get {
                return ResourceManager.GetString("Tonic", resourceCulture);
            }
        }
        
        public static string Track {
            get {
                return ResourceManager.GetString("Track", resourceCulture);
            }
        }
        
        public static string TransposeError {
            get {
                return ResourceManager.GetString("TransposeError", resourceCulture);
            }
        }
        
        public static string Tuning {
            get {
                return ResourceManager.GetString("Tuning", resourceCulture);
            }
        }
        
        public static string Tuning440Selected {
            get {
                return ResourceManager.GetString("Tuning440Selected", resourceCulture);
            }
        }
        
        public static string Tuning442Selected {
            get {
                return ResourceManager.GetString("Tuning442Selected", resourceCulture);
            }
        }
        
        public static string TwoPart {
            get {
                return ResourceManager.GetString("TwoPart", resourceCulture);
            }
        }
        
        public static string TwoPartInfo {
            get {
                return ResourceManager.GetString("TwoPartInfo", resourceCulture);
            }
        }
        
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        public static string Undo {
            get {
                return ResourceManager.GetString("Undo", resourceCulture);
            }
        }
        
        public static string UndoExecuted {
            get {
                return ResourceManager.GetString("UndoExecuted", resourceCulture);
            }
        }
        
        public static string UndoLimitOver {
            get {
                return ResourceManager.GetString("UndoLimitOver", resourceCulture);
            }
        }
        
        public static string UnknownDlsFormat {
            get {
                return ResourceManager.GetString("UnknownDlsFormat", resourceCulture);
            }
        }
        
        public static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
        
        public static string UnknownMmlFormat {
            get {
                return ResourceManager.GetString("UnknownMmlFormat", resourceCulture);
            }
        }
        
        public static string UnknownVersion {
            get {
                return ResourceManager.GetString("UnknownVersion", resourceCulture);
            }
        }
        
        public static string Upper {
            get {
                return ResourceManager.GetString("Upper", resourceCulture);
            }
        }
        
        public static string UseLowestAsRoot {
            get {
                return ResourceManager.GetString("UseLowestAsRoot", resourceCulture);
            }
        }
        
        public static string Verification {
            get {
                return ResourceManager.GetString("Verification", resourceCulture);
            }
        }
        
        public static string VerifyAllCombinations {
            get {
                return ResourceManager.GetString("VerifyAllCombinations", resourceCulture);
            }
        }
        
        public static string VerifyContinuous5Off {
            get {
                return ResourceManager.GetString("VerifyContinuous5Off", resourceCulture);
            }
        }
        
        public static string VerifyContinuous5On {
            get {
                return ResourceManager.GetString("VerifyContinuous5On", resourceCulture);
            }
        }
        
        public static string VerifyContinuous8Off {
            get {
                return ResourceManager.GetString("VerifyContinuous8Off", resourceCulture);
            }
        }
        
        public static string VerifyContinuous8On {
            get {
                return ResourceManager.GetString("VerifyContinuous8On", resourceCulture);
            }
        }
        
        public static string VerifyHiffen5Off {
            get {
                return ResourceManager.GetString("VerifyHiffen5Off", resourceCulture);
            }
        }
        
        public static string VerifyHiffen5On {
            get {
                return ResourceManager.GetString("VerifyHiffen5On", resourceCulture);
            }
        }
        
        public static string VerifyHiffen8Off {
            get {
                return ResourceManager.GetString("VerifyHiffen8Off", resourceCulture);
            }
        }
        
        public static string VerifyHiffen8On {
            get {
                return ResourceManager.GetString("VerifyHiffen8On", resourceCulture);
            }
        }
        
        public static string VerifyStackedChord {
            get {
                return ResourceManager.GetString("VerifyStackedChord", resourceCulture);
            }
        }
        
        public static string Verse {
            get {
                return ResourceManager.GetString("Verse", resourceCulture);
            }
        }
        
        public static string VersionConvertWindowTitle {
            get {
                return ResourceManager.GetString("VersionConvertWindowTitle", resourceCulture);
            }
        }
        
        public static string VersionNotSpecified {
            get {
                return ResourceManager.GetString("VersionNotSpecified", resourceCulture);
            }
        }
        
        public static string Volume {
            get {
                return ResourceManager.GetString("Volume", resourceCulture);
            }
        }
        
        public static string SolrivikInternalSoundSource {
            get {
                return ResourceManager.GetString("SolrivikInternalSoundSource", resourceCulture);
            }
        }
        
        public static string Warning8th {
            get {
                return ResourceManager.GetString("Warning8th", resourceCulture);
            }
        }
        
        public static string WarnPerfect8th {
            get {
                return ResourceManager.GetString("WarnPerfect8th", resourceCulture);
            }
        }
        
        public static string WaveExport {
            get {
                return ResourceManager.GetString("WaveExport", resourceCulture);
            }
        }
        
        public static string WaveFilter {
            get {
                return ResourceManager.GetString("WaveFilter", resourceCulture);
            }
        }
        
        public static string WaveFormatError {
            get {
                return ResourceManager.GetString("WaveFormatError", resourceCulture);
            }
        }
        
        public static string WaveTooLong {
            get {
                return ResourceManager.GetString("WaveTooLong", resourceCulture);
            }
        }
        
        public static string WaveTooShort {
            get {
                return ResourceManager.GetString("WaveTooShort", resourceCulture);
            }
        }
        
        public static string WholeNote {
            get {
                return ResourceManager.GetString("WholeNote", resourceCulture);
            }
        }
        
        public static string ZoomIn {
            get {
                return ResourceManager.GetString("ZoomIn", resourceCulture);
            }
        }
        
        public static string ZoomOut {
            get {
                return ResourceManager.GetString("ZoomOut", resourceCulture);
            }
        }
    }
}
