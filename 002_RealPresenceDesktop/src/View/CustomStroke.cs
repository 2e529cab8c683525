/*
 * Draws an ink stroke as a neat rectangle, ellipse or open arrow instead of a freehand line
 * through its points. DrawCore picks the figure from the shape given at construction. The
 * rectangle and ellipse come from two corner points found by scanning the stylus points. The arrow
 * runs from the first point to the third-from-last and has a two-armed head there. Each helper
 * rescans the points at draw time.
 */
using System;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;


namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Homemade stroke because there is no way with inkcanvas
    /// to draw shapes nicely.
    /// </summary>
    class CustomStroke : Stroke
    {
        /// <summary>
        /// Shape chosen at construction; any value DrawCore does not list draws a rectangle.
        /// </summary>
        private CustomShape currShape;

        internal CustomStroke(CustomShape shape, StylusPointCollection pts)
            : base(pts)
        {
            currShape = shape;
            StylusPoints = pts;
        }

        protected override void DrawCore(DrawingContext drawingContext,DrawingAttributes drawingAttributes)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            if (null == drawingAttributes)
            {
                throw new ArgumentNullException("drawingAttributes");
            }

            DrawingAttributes drawAttrs = drawingAttributes.Clone();
            // Pen built from the passed attributes, with the color as a solid brush and the width
            // as thickness. Every figure is drawn with this pen and a null brush, so none is
            // filled.
            Pen stylusPointPen = new Pen();
            stylusPointPen.Brush = new SolidColorBrush(drawingAttributes.Color);
            stylusPointPen.Thickness = drawingAttributes.Width;
            stylusPointPen.Freeze();

            switch (currShape)
            {
                case CustomShape.Rectangle:
                    drawingContext.DrawRectangle(null, stylusPointPen, new Rect(GetTheLeftTopPoint(), GetTheRightBottomPoint()));
                    break;
                case CustomShape.Ellipse:
                    drawingContext.DrawEllipse(null, stylusPointPen, GetCenterPoint(), GetRadiusX(), GetRadiusY());
                    break;
                case CustomShape.Arrow:
                    drawingContext.DrawGeometry(null, stylusPointPen, GetArrowGeometry());
                    break;
                default:
                    drawingContext.DrawRectangle(null, stylusPointPen, new Rect(GetTheLeftTopPoint(), GetTheRightBottomPoint()));
                    break;
            }
        }

        /// <summary>
        /// Returns one actual stylus point, not a combined minimum: the candidate is replaced
        /// whenever a point is smaller in X or in Y. For points (10,10), (20,30), (40,60), the
        /// first replaces the MaxValue seed and no later one is smaller, giving (10,10).
        /// </summary>
        private Point GetTheLeftTopPoint()
        {
            if (StylusPoints == null) throw new ArgumentNullException("StylusPoints");

            StylusPoint topleftpoint = new StylusPoint(double.MaxValue, double.MaxValue);
            foreach (var point in StylusPoints)
            {
                if (point.X < topleftpoint.X || point.Y < topleftpoint.Y)
                    topleftpoint = point;
            }

            return topleftpoint.ToPoint();
        }

        /// <summary>
        /// Mirror of GetTheLeftTopPoint seeded at (0,0): a point larger in X or in Y replaces the
        /// candidate, so the same three points give (40,60).
        /// </summary>
        private Point GetTheRightBottomPoint()
        {
            if (StylusPoints == null) throw new ArgumentNullException("StylusPoints");

            StylusPoint topleftpoint = new StylusPoint(0, 0);
            foreach (var point in StylusPoints)
            {
                if (point.X > topleftpoint.X || point.Y > topleftpoint.Y)
                    topleftpoint = point;
            }

            return topleftpoint.ToPoint();
        }

        /// <summary>
        /// Midpoint of the two corners; with (10,10) and (40,60) the center is (25,35).
        /// </summary>
        private Point GetCenterPoint()
        {
            Point lt = GetTheLeftTopPoint();
            Point rb = GetTheRightBottomPoint();
            Point centerpoint = new Point((lt.X+rb.X)/2,(rb.Y+lt.Y)/2);

            return centerpoint;
        }

        /// <summary>
        /// Half the horizontal span, 15 for the example points; GetRadiusY gives 25 the same way,
        /// so the ellipse fits the rectangle the same points would draw.
        /// </summary>
        private double GetRadiusX()
        {
            Point lt = GetTheLeftTopPoint();
            Point rb = GetTheRightBottomPoint();

            return Math.Abs(lt.X - rb.X)/2;
        }

        private double GetRadiusY()
        {
            Point lt = GetTheLeftTopPoint();
            Point rb = GetTheRightBottomPoint();

            return Math.Abs(lt.Y - rb.Y)/2;
        }

        private Geometry GetArrowGeometry()
        {
            PathGeometry pathGeometry = new PathGeometry();

            PathFigure pathFigure = new PathFigure();
            PolyLineSegment pLineSegment = new PolyLineSegment();
            pathFigure.Segments.Add(pLineSegment);
            // The shaft ends at the third-from-last point, so the stroke needs at least three
            // points; with fewer the index is negative and the indexer throws.
            pathFigure.StartPoint = StylusPoints[0].ToPoint();
            pLineSegment.Points.Add(StylusPoints[StylusPoints.Count - 3].ToPoint());
            pathGeometry.Figures.Add(pathFigure);

            PathFigure pathFigure2 = new PathFigure();
            PolyLineSegment pLineSegment2 = new PolyLineSegment();
            pathFigure2.Segments.Add(pLineSegment2);
            // CalculateArrow reads Segments[0] as a PolyLineSegment, which is why one is added to
            // this figure before the call.
            pathGeometry.Figures.Add(CalculateArrow(pathFigure2, StylusPoints[0].ToPoint(), StylusPoints[StylusPoints.Count - 3].ToPoint()));

            return pathGeometry;
        }

        /// <summary>
        /// Builds an open V of two armLength arms that meet at pt2 and point back toward pt1, each
        /// armAngle/2 degrees off the shaft; Matrix.Rotate adds to the previous rotation, so the
        /// second call leaves a net -22.5. With pt1 (0,0) and pt2 (100,0), v is (-15,0) and the arm
        /// ends land near (86.1,-5.7) and (86.1,5.7).
        /// </summary>
        private PathFigure CalculateArrow(PathFigure pathfig, Point pt1, Point pt2)
        {
            // Set Arrow sharpness 
            double armLength = 15;
            double armAngle = 45;
            // End Point = pt2 
            // Calculate Tangent and 2 Arms on Arrow Head 
            Matrix matrixCalc = new Matrix();
            Vector v = pt1 - pt2;
            v.Normalize();
            // Scale vector to Arrow arm length 
            v *= armLength;
            PolyLineSegment pLineSegment = pathfig.Segments[0] as PolyLineSegment;
            pLineSegment.Points.Clear();

            matrixCalc.Rotate(armAngle / 2);
            pathfig.StartPoint = pt2 + (v * matrixCalc);
            pLineSegment.Points.Add(pt2);//x 
            matrixCalc.Rotate(-armAngle);
            pLineSegment.Points.Add(pt2 + (v * matrixCalc));
            // Do not fill arrow, just draw outline 
            pathfig.IsClosed = false;
            return pathfig;
        }
    }
}
