/*!
  \file
  \brief   GraphicsRadialGradientenBrush class implementation
*/


// reference classes GraphicsBrush and GraphicsColorStop
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsRadialGradientenBrush Class

       This brush fills an object with a radial gradient around the center of
       the bounding box. Radius1 and Radius2 are given as fractions of the
       larger side of the bounding box (1 = half of that side).
    */
    public class GraphicsRadialGradientenBrush : GraphicsBrush
    {
        /*! \brief Get/Set the inner radius (fraction of the bounding box)
        */
        public double Radius1 { get; set; }


        /*! \brief Get/Set the outer radius (fraction of the bounding box)
        */
        public double Radius2 { get; set; }


        /*! \brief Get/Set the first color stop
        */
        public GraphicsColorStop ColorStop1 { get; set; }


        /*! \brief Get/Set the second color stop
        */
        public GraphicsColorStop ColorStop2 { get; set; }
    }
}
