/*!
  \file
  \brief   GraphicsLinearGradientenBrush class implementation
*/


// reference classes GraphicsBrush, GraphicsPoint and GraphicsColorStop
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsLinearGradientenBrush Class

       This brush fills an object with a linear gradient between two color
       stops. Start and End are given as fractions of the bounding box
       (0 = left/top edge, 1 = right/bottom edge).
    */
    public class GraphicsLinearGradientenBrush : GraphicsBrush
    {
        /*! \brief Get/Set the start point of the gradient (fraction of the bounding box)
        */
        public GraphicsPoint Start { get; set; }


        /*! \brief Get/Set the end point of the gradient (fraction of the bounding box)
        */
        public GraphicsPoint End { get; set; }


        /*! \brief Get/Set the first color stop
        */
        public GraphicsColorStop ColorStop1 { get; set; }


        /*! \brief Get/Set the second color stop
        */
        public GraphicsColorStop ColorStop2 { get; set; }
    }
}
