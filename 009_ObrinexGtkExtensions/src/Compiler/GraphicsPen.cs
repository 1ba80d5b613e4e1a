/*!
  \file
  \brief   GraphicsPen class implementation
*/


// reference class GraphicsColor
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsPen Class

       This class stores the color and the thickness of a line which forms a
       shape.
    */
    public class GraphicsPen
    {
        // ######################
        // ### PUBLIC METHODS ###
        // ######################

        // ----
        /*! \brief Create a new GraphicsPen Object
        */
        public GraphicsPen() : this(new GraphicsColor(), 1)
        {
        }


        // ----
        /*! \brief Create a new GraphicsPen Object
            \param color color of the line
        */
        public GraphicsPen(GraphicsColor color) : this(color, 1)
        {
        }


        // ----
        /*! \brief Create a new GraphicsPen Object
            \param color predefined color of the pen, present in the
                         GraphicsColors enumeration (Black, Blue, Green, Red,
                         White)
        */
        public GraphicsPen(GraphicsColors color) : this(new GraphicsColor(color), 1)
        {
        }


        // ----
        /*! \brief Create a new GraphicsPen Object
            \param color predefined color of the pen, present in the
                         GraphicsColors enumeration (Black, Blue, Green, Red,
                         White)
            \param line_width width of the line, the unit is defined by the
                              GenericGraphicsCompiler
        */
        public GraphicsPen(GraphicsColors color, double line_width) :
            this(new GraphicsColor(color), line_width)
        {
        }


        // ----
        /*! \brief Create a new GraphicsPen Object
            \param color color of the pen
            \param line_width width of the line, the unit is defined by the
                              GenericGraphicsCompiler
        */
        public GraphicsPen(GraphicsColor color, double line_width)
        {
            // Neither value is checked, so a null color or a zero or negative width is passed on
            // as given. The default width is 1 in the back end's own unit.
            Color = color;
            LineWidth = line_width;
        }


        /*! \brief Get/Set the Color of the pen
        */
        public GraphicsColor Color { get; set; }


        /*! \brief Get/Set the width of the pen
        */
        public double LineWidth { get; set; }
    }
}
