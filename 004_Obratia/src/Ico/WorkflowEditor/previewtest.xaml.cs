/*
 * Tries out mouse dragging in a WPF window. One Element records the element being dragged and the
 * last mouse position. Canvas mouse-down captures the mouse for that element, canvas mouse-move
 * shifts its TranslateTransform by the mouse delta while the left button is held, and canvas
 * mouse-up releases the capture. Releasing rectangle2 moves it into the nearest of three drop-zone
 * grids, offsets its transform so it stays in place, and starts a storyboard. canvas2 is panned in
 * a similar way, and a second transform mirrors its offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Obratia.Ico.WorkflowEditor
{
	/// <summary>
	/// Interaction logic for previewtest.xaml
	/// </summary>
	public partial class previewtest : Window
	{
		/// <summary>
		/// Shared drag state: the chosen element, a dragging flag, and the last mouse position in
		/// the canvas's coordinates.
		/// </summary>
		public class Element
		{
			private bool isDragging = false;
			public bool IsDragging
			{
				get { return isDragging; }
				set { isDragging = value; }
			}

			private IInputElement inputElement;
			public IInputElement InputElement
			{
				get
				{
					return inputElement;
				}
				// Choosing a new element always clears IsDragging, so a drag starts only when a
				// later move sees the left button pressed.
				set
				{
					inputElement = value;
					isDragging = false;
				}
			}

			private double x;
			public double X
			{
				get { return x; }
				set { x = value; }
			}

			private double y;
			public double Y
			{
				get { return y; }
				set { y = value; }
			}
		}

		private Storyboard dropBoxStoryboard;

		Element current = new Element();

		/// <summary>
		/// Candidate targets for SetupTarget. When two zones are equally close, the earlier one
		/// wins because the comparison is strict.
		/// </summary>
		List<Grid> dropZones = new List<Grid>();

		ResourceDictionary res = (ResourceDictionary)Application.LoadComponent(new Uri("Styles.xaml", UriKind.Relative));

		public previewtest()
		{
			InitializeComponent();

			dropZones.Add(sourceGrid);
			dropZones.Add(encoderGrid);
			dropZones.Add(destinationGrid);

			Style DropBoxStyle = (Style) res["DropBoxStyle"];
			// The storyboard is started after every drop in SetupTarget.
			dropBoxStoryboard = (Storyboard) res["RectangleStoryboard"];
		}

		/// <summary>
		/// Zeroes the current element's translate offsets so it sits at its layout position after
		/// the drop animation.
		/// </summary>
		private void dropBoxStoryboard_Completed( object sender, EventArgs e )
		{
			UIElement temp = (UIElement)current.InputElement;
			((TranslateTransform)temp.RenderTransform).X = 0;
			((TranslateTransform)temp.RenderTransform).Y = 0;
		}

		private void rectangle2_MouseMove(object sender, MouseEventArgs e)
		{
		}

		private void rectangle2_MouseDown( object sender, MouseButtonEventArgs e )
		{

			double x = (double)(((TranslateTransform) rectangle2.RenderTransform).X);
			double y = (double)(((TranslateTransform) rectangle2.RenderTransform).Y);

			// Setting InputElement here also resets IsDragging.
			current.InputElement = (IInputElement) sender;
			
			double x1 = (double)(((TranslateTransform) rectangle2.RenderTransform).X);
			double y1 = (double)(((TranslateTransform) rectangle2.RenderTransform).Y);

			Style DropBoxStyle = (Style) res["DropBoxStyle"];
			rectangle2.Style = DropBoxStyle;
		}

		private void rectangle2_MouseUp(object sender, MouseButtonEventArgs e)
		{
			SetupTarget( (IInputElement)sender, rectangle2);
		}
		
		private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The press point becomes the baseline for movement deltas; capture sends later mouse
			// events to the chosen element until Canvas_MouseUp releases it.
			current.X = Mouse.GetPosition((IInputElement)sender).X;
			current.Y = Mouse.GetPosition((IInputElement)sender).Y;
			if (current.InputElement != null)
			{
				current.InputElement.CaptureMouse();
			}
		}

		private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (current.InputElement != null)
			{
				current.InputElement.ReleaseMouseCapture();
			}
		}

		private void SetupTarget( IInputElement mouse, Rectangle dropBlock )
		{
			double mouseX = Mouse.GetPosition(mouse).X;
			double mouseY = Mouse.GetPosition(mouse).Y;

			double smallestDelta = 100000;
			Grid targetGrid = null;

			// Top-left corners are taken relative to the window root, so zones are compared corner
			// to corner; e.g. block at (100,50) and grid at (130,90) gives sqrt(30²+40²) = 50.
			Point p = dropBlock.TranslatePoint(new Point(0, 0), null);
			double dropX = p.X;
			double dropY = p.Y;

			foreach (Grid grid in dropZones)
			{
				// determine distance from the grid to the drop block.
				Point p1 = grid.TranslatePoint(new Point(0, 0), null);
				double gridX = p1.X;
				double gridY = grid.TranslatePoint(new Point(0, 0), null).Y;

				double x = (gridX - dropX);
				double y = (gridY - dropY);
				double delta = Math.Sqrt(x * x + y * y);

				string n = grid.Name;

				if (delta < smallestDelta)
				{
					targetGrid = grid;
					smallestDelta = delta;
				}
			}
			((Grid)dropBlock.Parent).Children.Remove(dropBlock);
			// Reparenting changes the block's layout position, so the difference between its old
			// and new corner is added to the transform to keep it where it was dropped.
			targetGrid.Children.Add(dropBlock);

			// drop block is the block being moved.
			p = dropBlock.TranslatePoint(new Point(0, 0), null);

			((TranslateTransform)dropBlock.RenderTransform).X += dropX - p.X;
			((TranslateTransform)dropBlock.RenderTransform).Y += dropY - p.Y;
			
			// The animation is aimed at rectangle2's transform regardless of which block was
			// passed in.
			Storyboard.SetTarget(dropBoxStoryboard.Children, rectangle2.RenderTransform);
			dropBoxStoryboard.Begin(this);
		}

		private void Canvas_MouseMove(object sender, MouseEventArgs e)
		{
			if (current.InputElement != null)
			{
				// IsDragging follows the left button on every move, so releasing the button stops
				// the drag.
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					current.IsDragging = true;
				}
				else
				{
					current.IsDragging = false;
				}
				if (current.IsDragging == true && current.InputElement != null)
				{

					double x = Mouse.GetPosition((IInputElement)sender).X;
					double y = Mouse.GetPosition((IInputElement)sender).Y;
					var trans = ((UIElement)current.InputElement).RenderTransform;

					{
						// With a plain TranslateTransform, the matrix offsets equal its X and Y;
						// e.g. offset 10, last x 40, now x 55 gives X = 25.
						double tempX = trans.Value.OffsetX;
						double tempY = trans.Value.OffsetY;

						UIElement temp = (UIElement)current.InputElement;

						((TranslateTransform)temp.RenderTransform).X = tempX + x - current.X;
						((TranslateTransform)temp.RenderTransform).Y = tempY + y - current.Y;
						
						// Advancing the baseline makes each move apply only the change since the
						// previous event.
						current.X = x;
						current.Y = y;
					}
				}
			}
		}

		private void rect1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			current.InputElement = (IInputElement)sender;
		}

		private void rect2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			current.InputElement = (IInputElement)sender;
		}

		private void canvas2_MouseMove(object sender, MouseEventArgs e)
		{

			// Unlike Canvas_MouseMove, this handler never advances current.X and current.Y, so
			// each move measures from the last Canvas_MouseDown position.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				Canvas myCanvas = (Canvas)sender;

				Point p = myCanvas.TranslatePoint(new Point(0, 0), null);
				double x = Mouse.GetPosition((IInputElement)myCanvas).X;
				double y = Mouse.GetPosition((IInputElement)myCanvas).Y;
				var trans = myCanvas.RenderTransform;

				{
					double tempX = trans.Value.OffsetX;
					double tempY = trans.Value.OffsetY;

					((TranslateTransform)myCanvas.RenderTransform).X = tempX + x - current.X;
					((TranslateTransform)myCanvas.RenderTransform).Y = tempY + y - current.Y;


					// for debugging
					SplineTestTrans2.X = -(((TranslateTransform)myCanvas.RenderTransform).X*2 + 0);
					// The mirror transform moves at double the canvas offset with the opposite
					// sign, and Y is shifted a further 400 up; e.g. canvas Y 10 gives -420.
					SplineTestTrans2.Y = -(((TranslateTransform)myCanvas.RenderTransform).Y*2 + 400);
				}
			}
		}
	}
} // end namespace 
