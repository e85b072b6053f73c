/*
 * Draws a progress ring with SkiaSharp. Setting Progress invalidates the surface, which raises
 * PaintSurface. OnPaint then clears the canvas, draws a full grey circle and draws over it an arc
 * whose sweep is Progress times 360 degrees.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.CustomControles
{
    /// <summary>
    /// A ring that fills clockwise from the top as Progress goes from 0 to 1.
    /// </summary>
    public class CircularProgressControl : SKCanvasView
    {
        /// <summary>
        /// Any change to Progress, whether from code or a binding, requests a repaint. The value is
        /// not clamped, so the sweep angle follows it directly.
        /// </summary>
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(
            nameof(Progress), typeof(double), typeof(CircularProgressControl), 0.0,
            propertyChanged: (bindable, oldValue, newValue) => ((CircularProgressControl)bindable).InvalidateSurface());

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public CircularProgressControl()
        {
            PaintSurface += OnPaint;
        }

        void OnPaint(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear();

            float size = Math.Min(e.Info.Width, e.Info.Height);
            // The stroke is a tenth of the shorter side, and the rect is inset by one stroke on
            // each side. For example, a 200 px side gives a 20 px stroke and the rect
            // (20,20)-(180,180). Only the shorter side is used, so a non-square view draws the
            // ring in its top-left square.
            float stroke = size / 10;
            var rect = new SKRect(stroke, stroke, size - stroke, size - stroke);

            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = stroke, IsAntialias = true, Color = SKColors.Gray })
            using (var path = new SKPath())
            {
                canvas.DrawOval(rect, paint);
                // Starting at -90 degrees puts the start of the arc at the top. Skia's positive
                // sweeps run clockwise on screen, so Progress 0.25 sweeps 90 degrees to the right.
                path.AddArc(rect, -90, (float)(360 * Progress));
                paint.Color = SKColor.Parse("#FFC225");
                canvas.DrawPath(path, paint);
            }
        }
    }
}
