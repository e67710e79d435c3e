/*
 * Holds a note key, volume and location; Equals matches another instance by reference or by all
 * three values.
 */
namespace NekoChord
{
    internal class KeyAndLocation
    {
        public int Key;
        public int Volume;
        public Location Location;

        public bool Equals(KeyAndLocation target)
        {
            if (this == target)
                return true;

            return Key == target.Key &&
                (Volume == target.Volume) &&
                Location.Equals(target.Location);
        }
    }
}
