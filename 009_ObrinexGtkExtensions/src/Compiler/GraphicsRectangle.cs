/*!
  \file
  \brief   GraphicsRectangle class implementation
*/


// no reference
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsRectangle Class

       This class stores the position (upper left corner) and the size of a
       rectangular area, e.g. coordinates of images, text paragraphs and the
       bounding box of brushes.
    */
    public class GraphicsRectangle
    {
        /*! \brief Create a new GraphicsRectangle (0, 0, 0, 0)
        */
        public GraphicsRectangle() : this(0, 0, 0, 0)
        {
        }


        /*! \brief Create a new GraphicsRectangle
            \param x      x of the upper left corner
            \param y      y of the upper left corner
            \param width  width of the rectangle
            \param height height of the rectangle
        */
        public GraphicsRectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }


        /*! \brief Get/Set the x coordinate of the upper left corner
        */
        public double X { get; set; }


        /*! \brief Get/Set the y coordinate of the upper left corner
        */
        public double Y { get; set; }


        /*! \brief Get/Set the width
        */
        public double Width { get; set; }


        /*! \brief Get/Set the height
        */
        public double Height { get; set; }
    }
}
