/*!
  \file
  \brief   GraphicsPoint class implementation
*/


// no reference
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsPoint Class

       This class stores a point (x, y) in the default unit of the compiler.
    */
    public class GraphicsPoint
    {
        /*! \brief Create a new GraphicsPoint (0, 0)
        */
        public GraphicsPoint() : this(0, 0)
        {
        }


        /*! \brief Create a new GraphicsPoint (x, y)
        */
        public GraphicsPoint(double x, double y)
        {
            X = x;
            Y = y;
        }


        /*! \brief Get/Set the x coordinate
        */
        public double X { get; set; }


        /*! \brief Get/Set the y coordinate
        */
        public double Y { get; set; }
    }
}
