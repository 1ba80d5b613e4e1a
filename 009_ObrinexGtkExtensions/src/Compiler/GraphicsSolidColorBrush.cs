/*!
  \file
  \brief   GraphicsSolidColorBrush class implementation
*/


// reference classes GraphicsBrush and GraphicsColor
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsSolidColorBrush Class

       This brush fills an object with one color.
    */
    public class GraphicsSolidColorBrush : GraphicsBrush
    {
        /*! \brief Create a new brush
            Color: black (see GraphicsColor class)
        */
        public GraphicsSolidColorBrush() : this(new GraphicsColor())
        {
        }


        /*! \brief Create a new brush with a predefined color of the
                   GraphicsColors enumeration
        */
        public GraphicsSolidColorBrush(GraphicsColors color) : this(new GraphicsColor(color))
        {
        }


        /*! \brief Create a new brush with the given color
        */
        public GraphicsSolidColorBrush(GraphicsColor color)
        {
            Color = color;
        }


        /*! \brief Get/Set the color of the brush
        */
        public GraphicsColor Color { get; set; }
    }
}
