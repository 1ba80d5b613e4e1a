/*!
  \file
  \brief   GraphicsColorStop class implementation
*/


// reference class GraphicsColor
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsColorStop Class

       This class stores Color and Offset of a GraphicsGradientBrush.
    */
    public class GraphicsColorStop
    {
        /*! \brief create a new ColorStop Class

            Offset: 0
            Color: red=0, blue=0, green=0, alpha=0
        */
        public GraphicsColorStop() : this(0, new GraphicsColor(0, 0, 0, 0))
        {
        }


        /*! \brief create a new ColorStop Class

            Offset: offset
            Color: color
        */
        public GraphicsColorStop(double offset,
                                 GraphicsColor color)
        {
            // The offset is stored without checks or sorting. The color is stored as the same
            // reference, so later changes to that GraphicsColor show up in this stop.
            Offset = offset;
            Color = color;
        }


        /*! \brief get/set the offset value
        */
        public double Offset { get; set; }


        /*! \brief get/set the color object
        */
        public GraphicsColor Color { get; set; }
    }
}
