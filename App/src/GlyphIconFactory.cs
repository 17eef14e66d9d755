/*
 * Draws one character of the "Material Design Icons" font, centred and antialiased, onto a
 * transparent square bitmap, and places such a glyph on the left side of a button.
 */
using System.Drawing;
using System.Windows.Forms;

internal static class GlyphIconFactory
{

   public static Bitmap RenderGlyphBitmap(char c, int size, Color? color)
   {
      // Null color falls back to white.
      Color colorval = color ?? Color.White;
      //Create a new Bitmap object
      Bitmap bitmap = new Bitmap(size, size);
      // The font height is 60% of the bitmap side; for example, a size of 24 gives 14.4 pixels.
      using (Graphics graphics = Graphics.FromImage(bitmap))
      using (Font font = new Font("Material Design Icons", size * 0.6f, FontStyle.Regular, GraphicsUnit.Pixel))
      using (SolidBrush brush = new SolidBrush(colorval))
      using (StringFormat format = new StringFormat
      {
         Alignment = StringAlignment.Center,
         LineAlignment = StringAlignment.Center
      })
      {
         // Use anti-aliasing for text rendering for better quality
         graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
         graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

         // Clear the background (makes it transparent)
         graphics.Clear(Color.Transparent);

         // Draw the character with the specified font, color, and format
         graphics.DrawString(c.ToString(), font, brush, new RectangleF(0, 0, size, size), format);
      }

      // Only the drawing objects are disposed; the caller owns the returned bitmap.
      return bitmap;
   }

   public static void ApplyGlyphIcon(Button button, char icon)
   {
      // Disposes the previous image first, so repeated calls do not pile up undisposed bitmaps.
      button.Image?.Dispose();
      button.Image = RenderGlyphBitmap(icon, 24, null);
      button.ImageAlign = ContentAlignment.MiddleLeft;
   }
}
