/*!
  \file
  \brief   GraphicsSize class implementation
*/


// no reference
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsSize Class

       This class stores a size, e.g. of a measured text or of a page.
    */
    public class GraphicsSize
    {
        /*! \brief Create a new GraphicsSize (0, 0)
        */
        public GraphicsSize() : this(0, 0)
        {
        }


        /*! \brief Create a new GraphicsSize (width, height)
        */
        public GraphicsSize(double width, double height)
        {
            Width = width;
            Height = height;
        }


        /*! \brief Get/Set the width
        */
        public double Width { get; set; }


        /*! \brief Get/Set the height
        */
        public double Height { get; set; }
    }
}
