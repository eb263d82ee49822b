/*
 * Holds two process-wide values, a windowing flag and a normalizer, both publicly writable.
 */
using System.Windows;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace audiotools {
    public static class RuntimeValues {
        public static bool Windowing = false;
        public static Normalization Normalizer = null;
    }
}
