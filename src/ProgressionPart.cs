using System.Collections.Generic;

namespace NekoChord
{
    /// <summary>
    /// A part of progression chords.
    /// </summary>
    public class ProgressionPart
    {
        /// <summary>
        /// Gets or sets the letter meaning the name of this part.
        /// </summary>
        public string Name;
        /// <summary>
        /// Gets or sets the max length to play chord sequences of this part.
        /// </summary>
        public int MaxLength;
        /// <summary>
        /// Sets the initial value.
        /// </summary>
        public void SetInitialValue()
        {
            // Overwrites any name already set, so a caller wanting another name must assign it
            // afterwards.
            Name = "A";
            // Clearing first means repeated calls leave exactly one primitive, not a growing list.
            Primitives.Clear();
            ProgressionPrimitive primitive = new ProgressionPrimitive();
            primitive.SetInitialValue();
            Primitives.Add(primitive);
            MaxLength = 16;
        }
        /// <summary>
        /// Gets the collection of primitives of progression chords.
        /// </summary>
        public IList<ProgressionPrimitive> Primitives = new List<ProgressionPrimitive>();
    }
}
