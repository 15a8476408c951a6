/*
 * Pans and zooms the canvas through its CompositeTransform when the user double taps, pinches or
 * drags. Scale is clamped to 1–5, and translation is clamped so the canvas edges stay inside the
 * view. A manipulation raises Started, then repeated Delta events, then Completed. Started stores
 * the gesture origin in FP, and each Delta shifts it and uses it as the scale center. Every scale
 * change is followed by SetScaleLimitations and then SetTranslateLimitations, because the
 * translate bounds depend on the clamped scale.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Microsoft.Phone.Controls;
using System.Windows.Shapes;

namespace General.UI
{
	public partial class GenMapControl : UserControl
	{
		#region Visual components
		public Canvas MapCanvas
		{
			get { return MapCnv; }
		}
		#endregion

		/// <summary>
		/// Gesture focus point in canvas coordinates, moved by each delta translation.
		/// </summary>
		Point FP;

		public GenMapControl()
		{
			InitializeComponent();
		}

		#region Map interaction implementation
		private void MapCnv_Tap(object sender, GestureEventArgs e)
		{

		}

		private void MapCnv_DoubleTap(object sender, GestureEventArgs e)
		{
			Point p = e.GetPosition(MapCnv);
			// As in MapCnv_ManipulationDelta, the center's move is made up in the translation so the view stays still.
			MapTransform.TranslateX += (p.X - MapTransform.CenterX) * (MapTransform.ScaleX - 1);
			MapTransform.TranslateY += (p.Y - MapTransform.CenterY) * (MapTransform.ScaleY - 1);
			MapTransform.CenterX = p.X;
			MapTransform.CenterY = p.Y;
			// Each double tap zooms 20% around the tapped point, e.g. 1.0 → 1.2 → 1.44.
			MapTransform.ScaleX *= 1.2;
			MapTransform.ScaleY *= 1.2;
			SetScaleLimitations();
			SetTranslateLimitations();
		}

		private void MapCnv_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			FP.X += e.DeltaManipulation.Translation.X;
			FP.Y += e.DeltaManipulation.Translation.Y;

			// Calculate manipulation Scale to compenstate phone rotation
			double Z = 0;
			if ((e.DeltaManipulation.Scale.X < 0.75) || (e.DeltaManipulation.Scale.X > 1.25))
			{
				Z = e.DeltaManipulation.Scale.Y;
			}
			else if ((e.DeltaManipulation.Scale.Y < 0.75) || (e.DeltaManipulation.Scale.Y > 1.25))
			{
				Z = e.DeltaManipulation.Scale.X;
			}
			else
			{
				// Both factors lie between 0.75 and 1.25, so the geometric mean is used, e.g. 1.1
				// and 0.9 give about 0.995.
				Z = Math.Sqrt(e.DeltaManipulation.Scale.X * e.DeltaManipulation.Scale.Y);
			}

			// Perform the transform operation
			if (Z > 0)
			{
				// Performe scale operations
				Point OldScaleCenter = new Point(MapTransform.CenterX,MapTransform.CenterY);
				MapTransform.CenterX = FP.X;
				MapTransform.CenterY = FP.Y;
				// Moving the center by d shifts the scaled image by d·(1−scale), so adding
				// d·(scale−1) keeps it still. At scale 2, a center move of 10 px adds 10 to
				// TranslateX.
				MapTransform.TranslateX += (FP.X - OldScaleCenter.X) * (MapTransform.ScaleX - 1);
				MapTransform.TranslateY += (FP.Y - OldScaleCenter.Y) * (MapTransform.ScaleY - 1);
				MapTransform.ScaleX *= Z;
				MapTransform.ScaleY *= Z;
				SetScaleLimitations();
			}
			if ((e.DeltaManipulation.Translation.X != 0) || (e.DeltaManipulation.Translation.Y != 0))
			{
				// Perform translate operation
				MapTransform.TranslateX += e.DeltaManipulation.Translation.X * MapTransform.ScaleX;
				// The drag delta is multiplied by the current scale, so at scale 2 a 5 px drag
				// adds 10.
				MapTransform.TranslateY += e.DeltaManipulation.Translation.Y * MapTransform.ScaleY;
			}
			SetTranslateLimitations();
			// At scale 1 the event is left unhandled, so it keeps bubbling to ancestors.
			e.Handled = (MapTransform.ScaleX != 1);
		}

		private void SetScaleLimitations()
		{
			if (MapTransform.ScaleX < 1) MapTransform.ScaleX = 1;
			if (MapTransform.ScaleY < 1) MapTransform.ScaleY = 1;
			if (MapTransform.ScaleX > 5) MapTransform.ScaleX = 5;
			if (MapTransform.ScaleY > 5) MapTransform.ScaleY = 5;
		}

		private void SetTranslateLimitations()
		{
			// These bounds keep the scaled canvas covering 0..Width. At scale 2 with center 100
			// and width 480, the range is −380..100, and at scale 1 both bounds are 0.
			double MinX = -((MapCnv.Width - MapTransform.CenterX) * (MapTransform.ScaleX - 1));
			double MinY = -((MapCnv.Height - MapTransform.CenterY) * (MapTransform.ScaleY - 1));
			double MaxX = MapTransform.CenterX * (MapTransform.ScaleX - 1);
			double MaxY = MapTransform.CenterY * (MapTransform.ScaleY - 1);
			if (MapTransform.TranslateX < MinX) MapTransform.TranslateX = MinX;
			else if (MapTransform.TranslateX > MaxX) MapTransform.TranslateX = MaxX;
			if (MapTransform.TranslateY < MinY) MapTransform.TranslateY = MinY;
			else if (MapTransform.TranslateY > MaxY) MapTransform.TranslateY = MaxY;
		}

		private void MapCnv_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			// Shapes stay visible during the gesture, and every other child is collapsed until
			// Completed.
			foreach (UIElement child in MapCnv.Children.Where(child => !(child is Shape)))
			{
				child.Visibility = Visibility.Collapsed;
			}
			FP = e.ManipulationOrigin;
		}

		public void ResetTransform()
		{
			// The center is left as it is, and at scale 1 it has no effect.
			MapTransform.TranslateX = 0;
			MapTransform.TranslateY = 0;
			MapTransform.ScaleX = 1;
			MapTransform.ScaleY = 1;
		}

		private void MapCnv_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			foreach (UIElement child in MapCnv.Children.Where(child => !(child is Shape)))
			{
				child.Visibility = Visibility.Visible;
			}
			e.Handled = (MapTransform.ScaleX != 1);
		}
		#endregion
	}
}
