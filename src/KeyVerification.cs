using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NekoChord
{
    /// <summary>調から外れた音の検出方法</summary>
    /// <remarks>調はハ長調(イ短調)とし、黒鍵の音を調から外れた音とする</remarks>
    public class KeyVerification
    {
        /// <summary>
        /// One error per note outside the key, located at the note's first tick. Null means
        /// cancelled.
        /// </summary>
        public static async Task<IList<OutOfKeyError>> Execute(AppModel model, CancellationTokenSource token)
        {
            var errors = new List<OutOfKeyError>();
            if (!model.VerificationSetting.CheckOutOfKey)
                return errors;

            await Task.Run(() =>
            {
                for (int i = 0; i < model.Editor.Score.Parts.Count && !token.IsCancellationRequested; i++)
                {
                    var notes = model.Editor.Score.Parts[i].Notes;
                    for (int j = 0; j < notes.Count; j++)
                    {
                        // Only the first tick of each note is checked.
                        if (notes[j] != null && (j == 0 || !ModelUtil.IsSameNote(notes[j - 1], notes[j])) && Pitch.IsSharp(notes[j].Key))
                        {
                            errors.Add(new OutOfKeyError() { Message = Properties.Resources.OutOfKey, Note = new Location() { Part = i, Tick = j } });
                        }
                    }
                }
            });

            return token.IsCancellationRequested ? null : errors;
        }
    }
}
