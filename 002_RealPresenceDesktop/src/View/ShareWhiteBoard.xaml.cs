/*
 * Lays a WPF window over a captured screen or window and uses an InkCanvas, with that snapshot as
 * its background, as an annotation whiteboard. CaptureScreen or CaptureWindow positions the window
 * and sets the background. Tool buttons then switch the canvas EditingMode and the IsCustomDraw
 * and IsTextInput flags, which attach or detach mouse handlers. Rectangle, ellipse and arrow
 * previews are rebuilt as one stroke on every mouse move. Text is typed into
 * TextBoxAnnotationAdorner instances on the adorner layer, which copy themselves into the canvas
 * children when they lose focus. The eraser remembers the previous mode and tool button so it can
 * restore them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

using System.IO;
using System.Runtime.InteropServices;
using RealPresenceDesktop.Utilities;
using Bitmap = System.Drawing.Bitmap;
using Rectangle = System.Drawing.Rectangle;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Interaction logic for ShareWhiteBoard.xaml
    /// </summary>
    public partial class ShareWhiteBoard
    {
        public ShareWhiteBoard()
        {
            InitializeComponent();
        }
        
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // By Loaded the native handle exists, so the window can be removed from Alt+Tab here.
            // When ShareMonitorIndex is not -1 the toolbox stacks vertically. Pen is recorded as
            // the tool to re-check after erasing, matching the default Ink mode.
            ViewUtils.HideWindowFromAltTabSelection(new WindowInteropHelper(this).Handle);
            if (ViewUtils.ShareMonitorIndex != -1)
                toolBoxStackPanel.Orientation = Orientation.Vertical;
            preEraseToggledBtn = btnPen;
        }
        // Utilized by multiple childrens of the colorGrid parent
        // Sets the stroke color for the inking area to current color selected
	    void ColorButton_Click(object sender, RoutedEventArgs e)
	    {
		    ToggleButton colorBtn = sender as ToggleButton;
		    // A fresh DrawingAttributes is built so that only the color changes. Width, height and
		    // highlighter are copied over, and any property not copied returns to its default.
		    DrawingAttributes drawingAtt = new DrawingAttributes();

		    // The color is read from the button's Background, so every color button needs a
		    // SolidColorBrush background or this cast throws.
		    drawingAtt.Color = ((SolidColorBrush)colorBtn.Background).Color;
		    drawingAtt.Width = whiteBoard.DefaultDrawingAttributes.Width;
		    drawingAtt.Height = whiteBoard.DefaultDrawingAttributes.Height;
		    drawingAtt.IsHighlighter = whiteBoard.DefaultDrawingAttributes.IsHighlighter;
		    whiteBoard.DefaultDrawingAttributes = drawingAtt;

		    // Iterates through all the children of it's colorGrid parent and disables all the other
			// toggle buttons that isn't currently selected
		    ToggleButton childColorBtn;
			// The other color toggles are unchecked, while the clicked one keeps whatever state
			// its click gave it. Clicking a checked color therefore unchecks it but still applies
			// the color.
			foreach (UIElement childColor in this.colorGrid.Children) {
				if (childColor is ToggleButton && childColor != sender) {
					childColorBtn = childColor as ToggleButton;
					childColorBtn.IsChecked = false;
				}
			}
	    }

        // Utilized by multiple childrens of the strokeSizePanel parent
        // Sets the size of the stroke on the inking area with respect to it's children
	    void SizeButton_Click(object sender, RoutedEventArgs e)
	    {
		    ToggleButton sizeBtn = sender as ToggleButton;
            DrawingAttributes drawingAtt = new DrawingAttributes();

            // Stroke width and height both come from the button's FontSize. For example, FontSize
            // 8 gives an 8x8 tip that is over 4, so it becomes a highlighter, while FontSize 4
            // gives a normal 4x4 pen. IsHighlighter is otherwise left at false.
            drawingAtt.Width = sizeBtn.FontSize;
            drawingAtt.Height = sizeBtn.FontSize;
            if (drawingAtt.Width > 4)
                drawingAtt.IsHighlighter = true;
            // Only the color is carried from the current attributes; every other property starts
            // fresh.
            drawingAtt.Color = whiteBoard.DefaultDrawingAttributes.Color;
            whiteBoard.DefaultDrawingAttributes = drawingAtt;

            reverseOtherSizeToggleBtn(sizeBtn);
	    }
        // Iterates through all the children of it's strokeSizePanel parent and disables all the other
        // toggle buttons that isn't currently selected
        private void reverseOtherSizeToggleBtn(ToggleButton currToggleBtn)
        {
            // The clicked size button is skipped; its own checked state is left as the click set
            // it.
            foreach (UIElement childSize in this.strokeSizePanel.Children)
            {
                if (childSize is ToggleButton && childSize != currToggleBtn)
                    ((ToggleButton)childSize).IsChecked = false;
            }
        }

	    public void CaptureWindow(IntPtr hWnd)
	    {
		    ScreenCaptureUtil screenCaptureUtil = new ScreenCaptureUtil();
		    Rectangle captureWindowBitmapRect;
		    Rectangle desktopRect = new Rectangle();

		    // The handle selects the window to capture; the rectangle of the captured area comes
		    // back through the out parameter.
		    Bitmap captureWindowBitmap = screenCaptureUtil.Capture(enmScreenCaptureMode.SpecialWindow, hWnd, out captureWindowBitmapRect);

		    // desktopRect starts empty and is filled by reference from the capture rectangle, then
		    // drives the position and size of this window.
		    ViewUtils.ConvertCoordinates(captureWindowBitmapRect, ref desktopRect);
            // GWL_STYLE reads the window style. The "fullscreen" branch is taken only when that
            // value equals WS_MAXIMIZE exactly, not when the bit is merely set.
            int windowStyle = ViewUtils.GetWindowLong(hWnd, (int)GetWindowLongConst.GWL_STYLE);
            if(windowStyle == (int)WindowStyles.WS_MAXIMIZE)
            {
                //fullscreen
                Left = desktopRect.Left;
                Top = desktopRect.Top;
                Width = desktopRect.Width;
                Height = desktopRect.Height;
            }
            else
            {
                //normal
                Left = desktopRect.Left - 4;
                // Together with the line above, a non-maximized window gets an overlay 4 left, 3
                // up, 8 wider and 8 taller. For example, a window at (100,50) sized 800x600 gives
                // an overlay at (96,47) sized 808x608.
                Top = desktopRect.Top - 3;
                Width = desktopRect.Width + 8;
                Height = desktopRect.Height + 8;
            }
            

		    // GetHbitmap creates a GDI bitmap that the managed Bitmap does not own. The
		    // BitmapSource is built first, then the Bitmap is disposed and the HBITMAP is freed
		    // with DeleteObject so no GDI handle stays behind. Int32Rect.Empty takes the whole
		    // bitmap.
		    IntPtr captureWindowHBitmap = captureWindowBitmap.GetHbitmap();
		    BitmapSource captureWindowSource =
			    Imaging.CreateBitmapSourceFromHBitmap(captureWindowHBitmap, IntPtr.Zero, Int32Rect.Empty,
								    BitmapSizeOptions.FromEmptyOptions());

		    captureWindowBitmap.Dispose();
		    PlatformInvokeGDI32.DeleteObject(captureWindowHBitmap);

		    whiteBoard.Background = new ImageBrush(captureWindowSource);
	    }

	    public void CaptureScreen(int screenIndex)
	    {
		    ScreenCaptureUtil screenCaptureUtil = new ScreenCaptureUtil();
		    Rectangle captureScreenBitmapRect;
		    Rectangle desktopRect;

		    // The screen index is passed through the same handle parameter the window mode uses.
		    Bitmap captureScreenBitmap = screenCaptureUtil.Capture(enmScreenCaptureMode.Screen, new IntPtr(screenIndex), out captureScreenBitmapRect);


		    desktopRect = new Rectangle();
		    ViewUtils.ConvertCoordinates(captureScreenBitmapRect, ref desktopRect);
		    // Unlike CaptureWindow, a screen capture is covered exactly, with no extra margin.
		    Left = desktopRect.Left;
		    Top = desktopRect.Top;
		    Width = desktopRect.Width;
		    Height = desktopRect.Height;

		    IntPtr captureScreenHBitmap = captureScreenBitmap.GetHbitmap();
		    BitmapSource captureScreenSource =
				    Imaging.CreateBitmapSourceFromHBitmap(captureScreenHBitmap, IntPtr.Zero, Int32Rect.Empty,
									    BitmapSizeOptions.FromEmptyOptions());

		    captureScreenBitmap.Dispose();
		    PlatformInvokeGDI32.DeleteObject(captureScreenHBitmap);

		    whiteBoard.Background = new ImageBrush(captureScreenSource);
	    }
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape hides the window rather than closing it, so its strokes and text stay for the
            // next showing.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Hide();
                App.ToolBar.ViewModel.IsWhiteBoardVisiable = false;
                // Borders of the share drawing object are shown again if it has them. Its refresh
                // timer is restarted only when it has borders, has a timer, and the registry
                // tablet-mode flag is not 1.
                if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders)
                    ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.ShowBorders();
                if (RealPresenceDesktop.Utilities.ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders && ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer != null && RegEditUtils.GetTabletModeFlagInRegistry() != 1)
                {                                        
                    ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer.Start();                    
                }
            }
        }
        /// <summary>
        /// This method will Block or UnBlock the Hot Keys when whiteboard is show/hide
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hot keys are blocked or unblocked only when ShareMonitorIndex is not -1; otherwise
            // visibility changes leave the blocker alone. Hide sets Visibility to Hidden, which
            // takes the UnBlock branch.
            if (ViewUtils.ShareMonitorIndex != -1)
            {
                if (this.Visibility == Visibility.Visible)
                {
                    App.ToolBar.HotKeyBlocker.Block();
                }
                else
                {
                    App.ToolBar.HotKeyBlocker.UnBlock();
                }
            }
        }

        #region Custom Draw

        /// <summary>
        /// The editing mode in force when the eraser was switched on, restored when it is switched
        /// off. preEraseToggledBtn is the tool button re-checked at that point; each drawing tool
        /// sets it.
        /// </summary>
        private InkCanvasEditingMode preEraseEditingMode = InkCanvasEditingMode.Ink;
        private ToggleButton preEraseToggledBtn = null;

        /// <summary>
        /// manage if enable custom draw behaviours
        /// by registering/unregistering the mouse event handlers
        /// </summary>
        private bool m_bCustomDraw = false;
        private bool IsCustomDraw
        {
            get { return m_bCustomDraw; }
            set
            {
                // Handlers are attached or detached only on a real change, so setting true twice
                // never subscribes twice, which would make each mouse event run a handler twice.
                if (m_bCustomDraw != value)
                {
                    m_bCustomDraw = value;
                    if (m_bCustomDraw)
                    {
                        whiteBoard.PreviewMouseDown += whiteBoard_PreviewMouseDown;
                        whiteBoard.PreviewMouseMove += whiteBoard_PreviewMouseMove;
                        whiteBoard.PreviewMouseUp += whiteBoard_PreviewMouseUp;
                    }
                    else
                    {
                        whiteBoard.PreviewMouseDown -= whiteBoard_PreviewMouseDown;
                        whiteBoard.PreviewMouseMove -= whiteBoard_PreviewMouseMove;
                        whiteBoard.PreviewMouseUp -= whiteBoard_PreviewMouseUp;
                    }
                }
            }
        }

        /// <summary>
        /// manage if enable textInput behaviours
        /// by registering/unregistering the mouse event handlers
        /// </summary>
        private bool m_bTextInput = false;
        private bool IsTextInput
        {
            get { return m_bTextInput; }
            set
            {
                // Same guard as IsCustomDraw. The tool handlers below never set both flags to
                // true, so shape drawing and text placement never react to the same click.
                if (m_bTextInput != value)
                {
                    m_bTextInput = value;
                    if (m_bTextInput)
                    {
                        whiteBoard.PreviewMouseDown += whiteBoard_TextInputPreviewMouseDown;
                    }
                    else
                    {
                        whiteBoard.PreviewMouseDown -= whiteBoard_TextInputPreviewMouseDown;
                    }
                }
            }
        }

        /// <summary>
        /// Shape built on each mouse move while custom drawing; set by the rectangle, circle and
        /// arrow buttons.
        /// </summary>
        private CustomShape m_bCurrCustomShape;

        /// <summary>
        /// if currently has Drawing Session
        /// </summary>
        private bool m_bDrawing = false;

        /// <summary>
        /// currentStroke in inkCanvas
        /// </summary>
        private Stroke currentStroke = null;

        /// <summary>
        /// records start and end mouse coordinates
        /// </summary>
        private Point mouseLeftDownPoint;
        /// <summary>
        /// mouseLeftDownPoint is the drag anchor and currentPoint the latest pointer position.
        /// PreviewMouseDown fires for any mouse button, so the anchor is set by any button.
        /// </summary>
        private Point currentPoint;

        /// <summary>
        /// Handles PreviewMouseUp Event On Drawing
        /// </summary>
        private void whiteBoard_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (currentStroke != null)
            {
                // replace orginal custom stroke with new created clone object for history operation
                whiteBoard.Strokes.Remove(currentStroke);
                whiteBoard.Strokes.Add(currentStroke.Clone());
            }
            // Clearing the flag stops later moves from reshaping the finished shape.
            m_bDrawing = false;
        }

        /// <summary>
        /// Handles PreviewMouseMove Event On Drawing
        /// </summary>
        private void whiteBoard_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (m_bDrawing == true)
            {
                // Positions are taken relative to the canvas, which is the sender, so they match
                // stroke coordinates.
                currentPoint = e.GetPosition((UIElement)sender);

                //Construct Polygon Vertices In StylusPointCollection
                StylusPointCollection polygonPoints = new StylusPointCollection();
                // Five points trace the box from the anchor to the pointer and close back on the
                // anchor. For example, anchor (10,20) and pointer (50,80) give (10,20), (10,80),
                // (50,80), (50,20), (10,20). The same list is handed to every shape kind.
                polygonPoints.Add(new StylusPoint(mouseLeftDownPoint.X, mouseLeftDownPoint.Y));
                polygonPoints.Add(new StylusPoint(mouseLeftDownPoint.X, currentPoint.Y));
                polygonPoints.Add(new StylusPoint(currentPoint.X, currentPoint.Y));
                polygonPoints.Add(new StylusPoint(currentPoint.X, mouseLeftDownPoint.Y));
                polygonPoints.Add(new StylusPoint(mouseLeftDownPoint.X, mouseLeftDownPoint.Y));

                //remove last stroke
                if (currentStroke != null)
                    whiteBoard.Strokes.Remove(currentStroke);

                //Add New Stroke
                switch (m_bCurrCustomShape)
                {
                    case CustomShape.Rectangle:
                        currentStroke = new CustomStroke(CustomShape.Rectangle, polygonPoints);
                        break;
                    case CustomShape.Ellipse:
                        currentStroke = new CustomStroke(CustomShape.Ellipse, polygonPoints);
                        break;
                    case CustomShape.Arrow:
                        currentStroke = new CustomStroke(CustomShape.Arrow, polygonPoints);
                        break;
                    // Any other enum value falls back to a rectangle.
                    default:
                        currentStroke = new CustomStroke(CustomShape.Rectangle, polygonPoints);
                        break;
                }

                //Sync DrawingAttributes From WhiteBoard
                currentStroke.DrawingAttributes.Color = whiteBoard.DefaultDrawingAttributes.Color;
                currentStroke.DrawingAttributes.Width = whiteBoard.DefaultDrawingAttributes.Width;
                currentStroke.DrawingAttributes.Height = whiteBoard.DefaultDrawingAttributes.Height;
                currentStroke.DrawingAttributes.IsHighlighter = whiteBoard.DefaultDrawingAttributes.IsHighlighter;
                whiteBoard.Strokes.Add(currentStroke);
            }
        }

        /// <summary>
        /// Handles PreviewMouseDown Event On Drawing
        /// </summary>
        private void whiteBoard_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a drag and records its anchor. The shape buttons set EditingMode to None, so
            // the canvas draws no freehand ink along the drag.
            m_bDrawing = true;
            mouseLeftDownPoint = e.GetPosition((UIElement)sender);
        }

        /// <summary>
        /// Handles PreviewMouseDown Event On Typing
        /// </summary>
        private void whiteBoard_TextInputPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseLeftDownPoint = e.GetPosition((UIElement)sender);
            // Each click in text mode adds a new editable text box at the click point, sized and
            // colored from the current DrawingAttributes.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(whiteBoard);
            TextBoxAnnotationAdorner adorner = new TextBoxAnnotationAdorner(whiteBoard, mouseLeftDownPoint.X, mouseLeftDownPoint.Y, whiteBoard.DefaultDrawingAttributes);
            adornerLayer.Add(adorner);
        }
        #endregion

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // Ink strokes, saved text box copies (the canvas children) and any still-open text
            // adorners are all removed, then the tool state returns to the pen.
            whiteBoard.Strokes.Clear();
            whiteBoard.Children.Clear();
            // GetAdorners returns null when the canvas has no adorners, which the loop condition
            // allows for.
            Adorner[] adorners = AdornerLayer.GetAdornerLayer(whiteBoard).GetAdorners(whiteBoard);
            for (int i = 0; adorners != null && i < adorners.Length; i++)
            {
                Adorner adorner = adorners[i];
                AdornerLayer.GetAdornerLayer(whiteBoard).Remove(adorner);
            }
            // btnNew acts as a push button, so it is unchecked after every use.
            btnNew.IsChecked = false;
            this.IsCustomDraw = false;
            this.IsTextInput = false;
            this.btnPen.IsChecked = true;
            // The null event args are not read by btnPen_Click.
            btnPen_Click(this.btnPen, null);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Bitmap files (*.bmp)|*.bmp";
            
            if(saveDialog.ShowDialog(this) == true)
            {
                try
                {
                    using (FileStream fs = new FileStream(saveDialog.FileName, FileMode.Create, FileAccess.Write))
                    {
                        // The left margin is taken off both dimensions. For example, ActualWidth
                        // 1000, ActualHeight 700 and margin 5 give a 995x695 bitmap. int.Parse
                        // needs the margin to print as a whole number, otherwise it throws into
                        // the catch below.
                        int leftMargin = int.Parse(whiteBoard.Margin.Left.ToString());
                        RenderTargetBitmap renderBmp =
                            new RenderTargetBitmap((int)whiteBoard.ActualWidth - leftMargin, (int)whiteBoard.ActualHeight - leftMargin, 0, 0, PixelFormats.Default);
                        // Rendering the InkCanvas includes its strokes, background and children,
                        // but not the adorner layer, which sits outside the canvas's subtree.
                        renderBmp.Render(whiteBoard);  
                        
                        BmpBitmapEncoder bmpEnc = new BmpBitmapEncoder();
                        bmpEnc.Frames.Add(BitmapFrame.Create(renderBmp));
                        bmpEnc.Save(fs);
                        fs.Close(); 
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while writing or rendering is shown in a message box titled with
                    // the window title, and nothing else is done.
                    System.Windows.MessageBox.Show(ex.Message, this.Title);
                }
            }
            // Runs whether the save worked, failed or was cancelled.
            btnSave.IsChecked = false;
        }
        
        private void btnErase_Click(object sender, RoutedEventArgs e)
        {
            // Checking the eraser remembers the current mode and switches to EraseByStroke, which
            // removes whole strokes that are touched. Unchecking restores that mode and re-checks
            // the last tool button. Shape and text handlers stay off in both branches.
            if (btnErase.IsChecked == true)
            {
                preEraseEditingMode = whiteBoard.EditingMode;
                whiteBoard.EditingMode = InkCanvasEditingMode.EraseByStroke;
            }
            else
            {
                whiteBoard.EditingMode = preEraseEditingMode;
                if (preEraseToggledBtn != null) preEraseToggledBtn.IsChecked = true;
            }
            this.IsCustomDraw = false;
            this.IsTextInput = false;
            reverseOtherOperationToggleBtns(btnErase);            
        }

        private void btnPen_Click(object sender, RoutedEventArgs e)
        {
            // Plain ink mode; pen becomes the tool the eraser restores.
            whiteBoard.EditingMode = InkCanvasEditingMode.Ink;
            preEraseToggledBtn = btnPen;
            this.IsCustomDraw = false;
            this.IsTextInput = false;
            reverseOtherOperationToggleBtns(btnPen);
        }

        private void btnRect_Click(object sender, RoutedEventArgs e)
        {
            // EditingMode None stops the canvas inking so only the custom mouse handlers draw. The
            // button is recorded for the eraser, and the shape kind is chosen.
            whiteBoard.EditingMode = InkCanvasEditingMode.None;
            preEraseToggledBtn = btnRect;
            this.IsCustomDraw = true;
            m_bCurrCustomShape = CustomShape.Rectangle;
            this.IsTextInput = false;
            reverseOtherOperationToggleBtns(btnRect);
        }

        private void btnCircle_Click(object sender, RoutedEventArgs e)
        {
            // The circle button draws an Ellipse shape.
            whiteBoard.EditingMode = InkCanvasEditingMode.None;
            preEraseToggledBtn = btnCircle;
            this.IsCustomDraw = true;
            m_bCurrCustomShape = CustomShape.Ellipse;
            this.IsTextInput = false;
            reverseOtherOperationToggleBtns(btnCircle);
        }

        private void btnArrow_Click(object sender, RoutedEventArgs e)
        {
            whiteBoard.EditingMode = InkCanvasEditingMode.None;
            preEraseToggledBtn = btnArrow;
            this.IsCustomDraw = true;
            m_bCurrCustomShape = CustomShape.Arrow;
            this.IsTextInput = false;
            reverseOtherOperationToggleBtns(btnArrow);
        }

        private void btText_Click(object sender, RoutedEventArgs e)
        {
            // Text mode turns off both ink and shape drawing, so a click only places a text box.
            whiteBoard.EditingMode = InkCanvasEditingMode.None;
            preEraseToggledBtn = btnText;
            this.IsCustomDraw = false;
            this.IsTextInput = true;
            reverseOtherOperationToggleBtns(btnText);
        }

        // Iterates through all the children of it's operationPanel parent and disables all the other
        // toggle buttons that isn't currently selected
        private void reverseOtherOperationToggleBtns(ToggleButton currCheckBtn)
        {
            // Keeps the operationPanel tools mutually exclusive. The clicked button is not forced
            // to checked.
            foreach (UIElement childOption in this.operationPanel.Children)
            {
                if (childOption is ToggleButton && childOption != currCheckBtn)
                {
                    ((ToggleButton)childOption).IsChecked = false;
                }
            }
        }
    }

    /// <summary>
    /// provides a border adorner for TextBoxAnnotationAdorner
    /// </summary>
    class SimpleCircleAdorner : Adorner
    {
        /// <summary>
        /// Draws a small circle at each corner of the adorned element; the text annotation shows it
        /// while its box has keyboard focus.
        /// </summary>
        public SimpleCircleAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        // Override the OnRender method to draw small circles
        // at the corners of the content.
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Get the bounds of the AdornedElement.
            Rect adornerBounds = new Rect(AdornedElement.DesiredSize);

            // Create a solid color brush to draw a background.
            SolidColorBrush brush = new SolidColorBrush(Colors.Green);
            // Fill is 20% opaque green with a 1.5-wide navy outline. With radius 3, each circle is
            // 6 across and centered on a corner, so half of it falls outside the element.
            brush.Opacity = 0.2;

            Pen pen = new Pen(new SolidColorBrush(Colors.Navy), 1.5);
            double radius = 3;
            drawingContext.DrawEllipse(brush, pen, adornerBounds.TopLeft, radius, radius);
            drawingContext.DrawEllipse(brush, pen, adornerBounds.TopRight, radius, radius);
            drawingContext.DrawEllipse(brush, pen, adornerBounds.BottomLeft, radius, radius);
            drawingContext.DrawEllipse(brush, pen, adornerBounds.BottomRight, radius, radius);
        }
    }

    /// <summary>
    /// A resizable annotation TextBox which is capable of rendering itself 
    /// for InkCanvas.
    /// </summary>
    internal class TextBoxAnnotationAdorner : Adorner
    {
        /// <summary>
        /// _parentAL is the layer this adorner removes itself from. _saveTextBox is its current
        /// copy on the canvas, and _isSaved says whether such a copy exists.
        /// </summary>
        private AdornerLayer _parentAL;
        private InkCanvas _whiteBoard;
        private TextBox _control;
        private SimpleCircleAdorner sca;
        private Point _location;
        private ArrayList _logicalChildren;
        private TextBox _saveTextBox;
        private bool _isSaved;

        /// <summary>
        /// A TextBoxAnnotationAdorner Constructor
        /// </summary>
        /// <param name="adornedElement"> the element to bind</param>
        /// <param name="left">left position of the text box</param>
        /// <param name="top">top position of the text box</param>
        /// <param name="drawingAttributes">Stroke Color and Width</param>
        public TextBoxAnnotationAdorner(UIElement adornedElement, double left, double top, DrawingAttributes drawingAttributes)
            : base(adornedElement)
        {
            // The adorned element is expected to be an InkCanvas; SaveToWhiteBoard adds its copy
            // to that canvas's children.
            _whiteBoard = adornedElement as InkCanvas;
            _parentAL = AdornerLayer.GetAdornerLayer(_whiteBoard);

            _control = new TextBox();
            // Pen width is mapped to a font size by adding 18. For example, width 2 gives font 20,
            // MinWidth 40 and a provisional height of 28. Width and Height are then set to NaN, so
            // the box sizes to its text and only MinWidth keeps a floor.
            _control.MinWidth = 2 * MappingFontSize(drawingAttributes.Width);
            _control.Height = this.MappingFontSize(drawingAttributes.Width) + 8;
            _control.Width = double.NaN;
            _control.Height = double.NaN;
            _control.TextWrapping = TextWrapping.Wrap;
            _control.AcceptsReturn = true;
            _control.Foreground = new SolidColorBrush(drawingAttributes.Color);
            _control.BorderThickness = new Thickness(2);
            _control.BorderBrush = new SolidColorBrush(drawingAttributes.Color);
            _control.FontSize = this.MappingFontSize(drawingAttributes.Width);
            // Focusing on Loaded lets typing start at once, and focus changes drive the save
            // logic.
            _control.Loaded += new RoutedEventHandler(_control_Loaded);
            _control.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(control_IsKeyboardFocusedChanged);
            _control.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(control_PreviewKeyDown);

            _location = new Point(left, top);


            // The corner marker is created once and added to a layer only while the box has focus.
            sca = new SimpleCircleAdorner(this._control);
            // Making the TextBox both a logical and a visual child lets it be measured, arranged,
            // drawn and given input; the overrides below report it as the only child.
            this.AddLogicalChild(this._control);
            this.AddVisualChild(this._control);

        }

        private void _control_Loaded(object sender, RoutedEventArgs e)
        {
            _control.Focusable = true;
            _control.Focus();
        }

        // Blocks further key input once the text exceeds the allowed number of lines
        private void control_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tx = sender as TextBox;
            // MaxLines defaults to Int32.MaxValue, so this blocks only when a limit has been set.
            // Once the line count exceeds it, every key press is swallowed.
            if (tx.LineCount > tx.MaxLines)
                e.Handled = true;
        }

        /// <summary>
        /// Mapping between FontSize And Pen Width
        /// if mapping function gets too complicated try to use enumerate mapping list
        /// </summary>
        /// <returns></returns>
        private double MappingFontSize(double size)
        {
            // For example, a pen width of 4 maps to a font size of 22.
            double originalValue = size;
            //f(x) = x+18
            double newValue = originalValue + 18;
            return newValue;
        }

        private void control_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AdornerLayer al;
            // Gaining focus gives a white, 2-thick editing look with corner markers. Losing focus
            // with only whitespace removes the whole adorner. Otherwise it switches to a
            // transparent, 1-thick look, drops the markers and saves a copy.
            if (_control.IsKeyboardFocused)
            {
                _control.Background = Brushes.White;
                _control.BorderThickness = new Thickness(2);
                al = AdornerLayer.GetAdornerLayer(_control);
                al.Add(sca);
            }
            else
            {
                if (string.IsNullOrEmpty(_control.Text.Trim()))
                {
                    _parentAL.Remove(this);
                }
                else
                {
                    _control.Background = Brushes.Transparent;
                    _control.BorderThickness = new Thickness(1);
                    al = AdornerLayer.GetAdornerLayer(_control);
                    al.Remove(sca);
                    SaveToWhiteBoard();
                }
            }
        }

        public void SaveToWhiteBoard()
        {
            // Any earlier copy is removed first, so each adorner has at most one copy on the
            // canvas even after repeated edits.
            if (_isSaved)
            {
                _whiteBoard.Children.Remove(_saveTextBox);
            }
            _saveTextBox = new TextBox();
            // The copy sits at the click location, is one unit smaller in each dimension than the
            // editor, and takes the editor's font size, color and text. As a canvas child it is
            // included when the board is saved to a bitmap.
            InkCanvas.SetLeft(_saveTextBox, _location.X);
            InkCanvas.SetTop( _saveTextBox, _location.Y);
            _saveTextBox.Width = _control.ActualWidth - 1;
            _saveTextBox.Height = _control.ActualHeight - 1;
            _saveTextBox.FontSize = _control.FontSize;
            _saveTextBox.Foreground = _control.Foreground;
            _saveTextBox.Text = _control.Text;
            _whiteBoard.Children.Add(_saveTextBox);
            _isSaved = true;
        }

        /// <summary>
        /// The AnnotatedTextBox.
        /// </summary>
        /// <value>The AnnotatedTextBox.</value>
        public TextBox AnnotatedTextBox
        {
            get
            {
                return this._control;
            }
        }

        #region Override Functions

        protected override Size MeasureOverride(Size constraint)
        {
            // The TextBox is measured against the full constraint, and its desired size becomes
            // the adorner's size.
            _control.Measure(constraint);
            return _control.DesiredSize;
        }


        protected override Size ArrangeOverride(Size finalSize)
        {
            // The TextBox is placed with its top-left at the click location. For example, a click
            // at (120,40) puts the box's corner there, at the size the layer arranges.
            Rect rect = new Rect(_location, finalSize);
            _control.Arrange(rect);
            return finalSize;
        }

        /// <summary>
        /// Get Visual Child
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // Exactly one visual child, the TextBox, reachable only at index 0.
                return 1;
            }
        }


        /// <summary>
        /// Get the specified visual child
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index != 0) throw new ArgumentOutOfRangeException("index");
            return _control;
        }

        /// <summary>
        /// Get Logical Children
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                // The list is built on first request and holds only the TextBox.
                if (this._logicalChildren == null)
                {
                    this._logicalChildren = new ArrayList();
                    this._logicalChildren.Add(this._control);
                }

                return this._logicalChildren.GetEnumerator();
            }
        }
        #endregion
    }
}
