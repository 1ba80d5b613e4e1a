/*!
  \file
  \brief   graphics shapes implementation
*/


#pragma warning disable RCS1057


namespace Obrinex.GtkExtensions.Compiler
{
    using System;
    using System.Collections.Generic;


    /*! \brief GraphicsShape Object

       This class implements an abstract Shape type, which is a generic GraphicsObject
       with a pen and the isClosed property.
    */
    public abstract class GraphicsShape : GraphicsObject
    {
        /*! \brief Get/Set the pen property
        */
        public GraphicsPen Pen { get; set; }


        /*! \brief Do only stroke the line (false) or close the path and fill the object (true)?
                   When set to true, the path will draw a line from the start to the end
                   coordinates.
        */
        public bool IsClosed { get; set; }


        /*! \brief Get the GraphicsRectangle which represents the bounding box of the shape
        */
        public abstract GraphicsRectangle GetBoundingBox();
    }



    /*! \brief GraphicsShapeLine Object

       This class implements a line which is a generic shape.
    */
    public class GraphicsShapeLine : GraphicsShape
    {
        private double x_start;
        private double y_start;
        private double x_end;
        private double y_end;
        private GraphicsBrush brush;



        /*! \brief Create an instance of the GraphicsShapeLine class

            Line properties: Line( (0, 0) -> (0, 0) )
            Pen: none
        */
        public GraphicsShapeLine() : this(0, 0, 0, 0)
        {
        }


        /*! \brief Create an instance of the GraphicsShapeLine class

            Line properties:
                Line( (start.X, start.Y) -> (end.X, end.Y) )

            \param start   start point of the line
            \param end     end point of the line
        */
        public GraphicsShapeLine(GraphicsPoint start, GraphicsPoint end) :
                  this(start.X, start.Y, end.X, end.Y)
        {
        }


        /*! \brief Create an instance of the GraphicsShapeLine class

            Line properties: Line( (x_start, y_start) -> (end.X, end.Y) )

            \param x_start X of start point of the line
            \param y_start Y of start point of the line
            \param end     end point of the line
        */
        public GraphicsShapeLine(double x_start, double y_start, GraphicsPoint end) :
                  this (x_start, y_start, end.X, end.Y)
        {
        }


        /*! \brief Create an instance of the GraphicsShapeLine class

            Line properties: Line( (start.X, start.Y) -> (x_end, y_end) )

            \param start   start point of the line
            \param x_end   X of end point of the line
            \param y_end   Y of end point of the line
        */
        public GraphicsShapeLine(GraphicsPoint start, double x_end, double y_end) :
                  this(start.X, start.Y, x_end, y_end)
        {
        }


        /*! \brief Create an instance of the GraphicsShapeLine class

            Line properties: Line( (x_start y_start) -> (x_end, y_end) )

            \param x_start X of start point of the line
            \param y_start Y of start point of the line
            \param x_end   X of end point of the line
            \param y_end   Y of end point of the line
        */
        public GraphicsShapeLine(double x_start, double y_start, double x_end, double y_end)
        {
            XStart = x_start;
            YStart = y_start;
            XEnd = x_end;
            YEnd = y_end;
            // The constructor sets IsClosed to false. GraphicsCompiler calls ClosePath only when
            // IsClosed is true, which GraphicsShapePath.Add also forces to false.
            IsClosed = false;
        }



        /*! \brief Get/Set the X-Component of the start point of the line
        */
        public double XStart
        {
            get => x_start;
            set
            {
                x_start = value;
                // Each coordinate setter recalculates the brush's bounding box, so the box always
                // follows the current geometry.
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief Get/Set the Y-Component of the start point of the line
        */
        public double YStart
        {
            get => y_start;
            set
            {
                y_start = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief Get/Set the X-Component of the end point of the line
        */
        public double XEnd
        {
            get => x_end;
            set
            {
                x_end = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief Get/Set the Y-Component of the end point of the line
        */
        public double YEnd
        {
            get => y_end;
            set
            {
                y_end = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief  Get/Set the GraphicsBrush Property of the Object

            Fill the object only when IsClosed is true
            (draws a line from the end to the start point before filling)
        */
        public override GraphicsBrush Brush
        {
            get => brush;
            set
            {
                brush = value;
                if (brush != null)
                    brush.BoundingBox = GetBoundingBox();
            }
        }


        /*! \brief Get a GraphicsRectangle with the bounding box of the shape
        */
        public override GraphicsRectangle GetBoundingBox()
        {
            double x, y, width, height;
            // The box is normalized so that width and height never go below zero. For example, (5,
            // 8) to (2, 3) gives x=2, y=3, width=3, height=5.
            x = (x_start < x_end) ? x_start : x_end;
            y = (y_start < y_end) ? y_start : y_end;
            width = Math.Abs(x_start - x_end);
            height = Math.Abs(y_start - y_end);

            return new GraphicsRectangle(x, y, width, height);
        }
    }



    /*! \brief GraphicsShapeCircle Object

       This class implements a circle which is a generic shape.
    */
    public class GraphicsShapeCircle : GraphicsShape
    {
        private double x;
        private double y;
        private double radius;
        private GraphicsBrush brush;



        /*! \brief Create an instance of the GraphicsShapeCircle class

            Circle properties: Circle( (0, 0) -> 0 )
            Pen: none
        */
        public GraphicsShapeCircle() : this(0, 0, 0)
        {
        }


        /*! \brief Create an instance of the GraphicsShapeCircle class

            Circle properties: Circle( (point.X, point.Y) -> radius )

            \param point    center point of the circle
            \param radius   radius of the circle
        */
        public GraphicsShapeCircle(GraphicsPoint point, double radius) : this(point.X, point.Y, radius)
        {
        }


        /*! \brief Create an instance of the GraphicsShapeCircle class

            Circle properties: Circle( (x, y) -> radius )

            \param x        x-coordinate of the center point of the circle
            \param y        y-coordinate of the center point of the circle
            \param radius   radius of the circle
        */
        public GraphicsShapeCircle(double x, double y, double radius)
        {
            X = x;
            Y = y;
            Radius = radius;
            // The constructor sets IsClosed to false, so GraphicsCompiler calls no ClosePath for a
            // circle unless a caller sets it.
            IsClosed = false;
        }


        /*! \brief Get/Set the X-Component of the center point of the circle
        */
        public double X
        {
            get => x;
            set
            {
                x = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief Get/Set the Y-Component of the center point of the circle
        */
        public double Y
        {
            get => y;
            set
            {
                y = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief Get/Set the radius of the circle
        */
        public double Radius
        {
            get => radius;
            set
            {
                radius = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief  Get/Set the GraphicsBrush Property of the Object
         */
        public override GraphicsBrush Brush
        {
            get => brush;
            set
            {
                brush = value;
                if (brush != null)
                    brush.BoundingBox = GetBoundingBox();
            }
        }


        /*! \brief Get a GraphicsRectangle with the bounding box of the circle
        */
        public override GraphicsRectangle GetBoundingBox()
        {
            double x, y, width, height;
            // For example, center (10, 20) with radius 5 gives x=5, y=15, width=10, height=10. A
            // negative radius gives a negative width and height.
            x = X - Radius;
            y = Y - Radius;
            width = 2 * Radius;
            height = 2 * Radius;

            return new GraphicsRectangle(x, y, width, height);
        }
    }



    /*! \brief GraphicsShapePolygone Object

       This class implements a polygone which is a generic shape.
    */
    public class GraphicsShapePolygone : GraphicsShape
    {
        /*! \brief Store the points of the polygone
        */
        public GraphicsPoint[] points;
        /// <summary>
        /// The public field points and the Points property share storage. Writing to the field
        /// directly skips the bounding box update on the brush.
        /// </summary>
        private GraphicsBrush brush;



        /*! \brief Create an instance of the GraphicsShapePolygone class

            \param points   Points of the polygone as GraphicsPoint Array
        */
        public GraphicsShapePolygone(GraphicsPoint[] points)
        {
            // The array is kept by reference, so changing its elements afterwards does not refresh
            // the brush's bounding box.
            Points = points;
        }


        /*! \brief Create an instance of the GraphicsShapePolygone class

            \param points   Points of the polygone as List<GraphicsPoint>
        */
        public GraphicsShapePolygone(List<GraphicsPoint> points)
        {
            // A null list throws here. The array constructor, by contrast, accepts null.
            Points = points.ToArray();
        }


        /*! \brief Get/Set the points of the polygone as GraphicsPoint Array
        */
        public GraphicsPoint[] Points
        {
            get => points;
            set
            {
                points = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief  Get/Set the GraphicsBrush Property of the Object

            Fill the object only when IsClosed is true
            (draws a line from the last to the first point before filling)
        */
        public override GraphicsBrush Brush
        {
            get => brush;
            set
            {
                brush = value;
                if (brush != null)
                    brush.BoundingBox = GetBoundingBox();
            }
        }


        /*! \brief Get a GraphicsRectangle with the bounding box of the polygone
        */
        public override GraphicsRectangle GetBoundingBox()
        {
            // A null array gives an empty rectangle, while the list constructor throws on null.
            if (points == null)
            {
                return new GraphicsRectangle();
            }

            // An empty array leaves these start values in place, so the result would have MaxValue
            // as its origin and a negative size.
            double minX = Double.MaxValue;
            double maxX = Double.MinValue;
            double minY = Double.MaxValue;
            double maxY = Double.MinValue;

            foreach (var item in points)
            {
                if (item.X < minX)
                {
                    minX = item.X;
                }
                if (item.X > maxX)
                {
                    maxX = item.X;
                }
                if (item.Y < minY)
                {
                    minY = item.Y;
                }
                if (item.Y > maxY)
                {
                    maxY = item.Y;
                }
            }
            // For example, the points (1, 4), (6, 2) and (3, 9) give x=1, y=2, width=5, height=7.
            return new GraphicsRectangle(minX, minY, maxX - minX, maxY - minY);
        }
    }



    /*! \brief GraphicsShapeArc Object

       This class implements an arc which is a generic shape.
    */
    public class GraphicsShapeArc : GraphicsShape
    {
        private double radius;
        private double start_arc_in_degree;
        private double end_arc_in_degree;
        private GraphicsBrush brush;
        private GraphicsPoint position = new GraphicsPoint();


        /*! \brief Create an instance of the GraphicsShapeArc class

            \param position First point for line drawing in pixels.
                  (normally the center point of the arc)

            \param radius Radius of the arc in pixels.

            \param start_arc_in_degree Start point of the arc in degree where
                                       0° is the vector in x-direction and angle
                                       is increasing counter clockwise.

            \param end_arc_in_degree End point of the arc in degree where
                                     0° is the vector in x-direction and angle is
                                     increasing counter clockwise.
        */
        public GraphicsShapeArc(GraphicsPoint position, double radius, double start_arc_in_degree, double end_arc_in_degree)
        {
            // Position is assigned last. The setters before it therefore recalculate only while a
            // brush is set, and there is none during construction.
            Radius = radius;
            StartArcInDegree = start_arc_in_degree;
            EndArcInDegree = end_arc_in_degree;
            Position = position;
        }


        /*! \brief Get/Set the position point of the arc

            First point for line drawing
            (normally the center point of the arc)
        */
        public GraphicsPoint Position
        {
            get => position;
            set
            {
                position = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief Get/Set the radius of the circle
        */
        public double Radius
        {
            get => radius;
            set
            {
                radius = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief Get/Set the start point of the arc in degree where
                   0° is the vector in x-direction and angle is
                   increasing counter clockwise.
        */
        public double StartArcInDegree
        {
            get => start_arc_in_degree;
            set
            {
                start_arc_in_degree = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief Get/Set the end point of the arc in degree where
                   0° is the vector in x-direction and angle is
                   increasing counter clockwise.
        */
        public double EndArcInDegree
        {
            get => end_arc_in_degree;
            set
            {
                end_arc_in_degree = value;
                if (Brush != null)
                {
                    brush.BoundingBox = GetBoundingBox();
                }
            }
        }


        /*! \brief  Get/Set the GraphicsBrush Property of the Object
         */
        public override GraphicsBrush Brush
        {
            get => brush;
            set
            {
                brush = value;
                if (brush != null)
                    brush.BoundingBox = GetBoundingBox();
            }
        }



        /*! \brief Get the GraphicsRectangle which represents the bounding box of the shape
        */
        public override GraphicsRectangle GetBoundingBox()
        {
            // The two end points of the arc and every multiple of 90° passed on the way from start
            // to end (counter clockwise) are used. For example, radius 10 about (0, 0) from 0° to
            // 180° gives x=-10, y=0, width=20, height=10.
            double start = StartArcInDegree;
            double end = EndArcInDegree;
            if (end < start)
            {
                end += Math.Ceiling((start - end) / 360) * 360;
            }
            double startX = Radius * Math.Cos(((double)StartArcInDegree / 180) * Math.PI) + Position.X;
            double startY = Radius * Math.Sin(((double)StartArcInDegree / 180) * Math.PI) + Position.Y;
            double endX   = Radius * Math.Cos(((double)EndArcInDegree / 180) * Math.PI) + Position.X;
            double endY   = Radius * Math.Sin(((double)EndArcInDegree / 180) * Math.PI) + Position.Y;
            double minX   = startX < endX ? startX : endX;
            double minY   = startY < endY ? startY : endY;
            double maxX   = startX < endX ? endX : startX;
            double maxY   = startY < endY ? endY : startY;
            double firstQuarter = Math.Ceiling(start / 90);
            for (double k = firstQuarter; k * 90 <= end && k < firstQuarter + 4; k++)
            {
                double px = Radius * Math.Cos(k / 2 * Math.PI) + Position.X;
                double py = Radius * Math.Sin(k / 2 * Math.PI) + Position.Y;
                minX = Math.Min(minX, px);
                maxX = Math.Max(maxX, px);
                minY = Math.Min(minY, py);
                maxY = Math.Max(maxY, py);
            }
            double width  = maxX - minX;
            double height = maxY - minY;

            return new GraphicsRectangle(minX, minY, width, height);
        }
    }



    /*! \brief GraphicsShapePath Object

       This class implements a path which is a generic shape.
    */
    public class GraphicsShapePath : GraphicsShape
    {
        private GraphicsBrush brush;


        /*! \brief Get a List<GraphicsShape> with all shapes of the path
        */
        public List<GraphicsShape> Shapes { get; set; }


        /*! \brief Create an instance of the GraphicsShapePath class
        */
        public GraphicsShapePath()
        {
            Shapes = new List<GraphicsShape>();
        }


        /*! \brief  Add another GraphicsShape to the path
        */
        public void Add(GraphicsShape shape)
        {
            // Any shape added to the path has IsClosed forced to false, so each part draws open.
            shape.IsClosed = false;
            Shapes.Add(shape);
            // Changing Shapes directly, or changing a part after it has been added, does not
            // refresh the brush's bounding box.
            if (Brush != null)
            {
                brush.BoundingBox = GetBoundingBox();
            }
        }


        /*! \brief  Get/Set the GraphicsBrush Property of the Object.

            Fill the object only when IsClosed is true
            (draws a line from the last to the first point before filling)
        */
        public override GraphicsBrush Brush
        {
            get => brush;
            set
            {
                brush = value;
                if (brush != null)
                    brush.BoundingBox = GetBoundingBox();
            }
        }


        /*! \brief Get a GraphicsRectangle with the bounding box of the polygone
        */
        public override GraphicsRectangle GetBoundingBox()
        {
            // An empty path gives an empty rectangle and no MaxValue origin.
            if (Shapes.Count == 0)
            {
                return new GraphicsRectangle();
            }

            double minX = Double.MaxValue;
            double maxX = Double.MinValue;
            double minY = Double.MaxValue;
            double maxY = Double.MinValue;

            foreach (var item in Shapes)
            {
                GraphicsRectangle g = item.GetBoundingBox();
                if (g.X < minX)
                {
                    minX = g.X;
                }
                // The far edges are compared with X + Width and Y + Height, so a part's box must
                // have a size of zero or more for the union to be right.
                if (g.X + g.Width > maxX)
                {
                    maxX = g.X + g.Width;
                }
                if (g.Y < minY)
                {
                    minY = g.Y;
                }
                if (g.Y + g.Height > maxY)
                {
                    maxY = g.Y + g.Height;
                }
            }
            return new GraphicsRectangle(minX, minY, maxX - minX, maxY - minY);
        }
    }
}
