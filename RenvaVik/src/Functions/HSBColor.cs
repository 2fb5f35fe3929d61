/*
 * Brightness shifts in the HSB (hue, saturation, brightness) model, with brightness on the
 * 0-255 scale that Dioda uses to light and dim its LED.
 */
using System;
using System.Drawing;

namespace RenvaVik.Functions
{
    public class HSBColor
    {
        /// <summary>
        /// Zwraca kolor o jasności przesuniętej o podaną wartość (0-255); odcień i nasycenie zostają.
        /// Black has no hue, so it becomes the grey of the new brightness.
        /// </summary>
        public static Color ShiftBrighness(Color color, float shift)
        {
            int brightness = Math.Max(color.R, Math.Max(color.G, color.B));
            float nowa = Math.Max(0f, Math.Min(255f, brightness + shift));
            if (brightness == 0)
                return Color.FromArgb(color.A, (int)nowa, (int)nowa, (int)nowa);

            // Scaling all three components keeps hue and saturation and sets the largest to nowa.
            float k = nowa / brightness;
            return Color.FromArgb(color.A, (int)(color.R * k), (int)(color.G * k), (int)(color.B * k));
        }
    }
}
