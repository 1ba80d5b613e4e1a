/*!
  \file
  \brief   GraphicsShapeRectangle class implementation
*/


// reference classes GraphicsShape and GraphicsRectangle
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsShapeRectangle Object

       This class implements a rectangle which is a generic shape.
    */
    public class GraphicsShapeRectangle : GraphicsShape
    {
        private GraphicsRectangle coordinates;
        private GraphicsBrush brush;


        /*! \brief Create an instance of the GraphicsShapeRectangle class

            \param x      x of the upper left corner
            \param y      y of the upper left corner
            \param width  width of the rectangle
            \param height height of the rectangle
        */
        public GraphicsShapeRectangle(double x, double y, double width, double height)
        {
            Coordinates = new GraphicsRectangle(x, y, width, height);
            IsClosed = false;
        }


        /*! \brief Get/Set the coordinates of the rectangle
        */
        public GraphicsRectangle Coordinates
        {
            get => coordinates;
            set
            {
                coordinates = value;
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


        /*! \brief Get a GraphicsRectangle with the bounding box of the rectangle
        */
        public override GraphicsRectangle GetBoundingBox()
        {
            return new GraphicsRectangle(Coordinates.X, Coordinates.Y, Coordinates.Width, Coordinates.Height);
        }
    }
}
