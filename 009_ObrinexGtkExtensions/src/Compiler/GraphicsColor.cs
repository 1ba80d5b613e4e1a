/*!
  \file
  \brief   GraphicsColor class implementation
*/


/*! \brief   GenericGraphicCompiler Namespace

    The GenericGraphicsCompiler defines the visual tree from a generic graphics
    definiton and translates them into the specific compiler target system, e.g.
    Cairo (Linux)
*/
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief   GraphicsColor Class

       The Color defines a the color generation used for filling objects and
       drawing lines by the GraphicsBrushes and GraphicsPen. The colors are
       defined as additive RGB colors.
    */
    public class GraphicsColor
    {
        // ######################
        // ### PUBLIC METHODS ###
        // ######################

        // ----
        /*! \brief Create a new Color Object
            Black Color (0, 0, 0)
        */
        public GraphicsColor() : this(0, 0, 0, 1)
        {
        }


        // ----
        /*! \brief Create a new Color Object
            \param red red color (0 - 1)
            \param green green color (0 - 1)
            \param blue blue color (0 - 1)
        */
        public GraphicsColor(double red,
                             double green,
                             double blue) : this(red, green, blue, 1)
        {
        }


        // ----
        /*! \brief Create a new Color Object
            \param red red color (0 - 1)
            \param green green color (0 - 1)
            \param blue blue color (0 - 1)
            \param alpha alpha color (0 - 1)
        */
        public GraphicsColor(double red,
                             double green,
                             double blue,
                             double alpha)
        {
            // The components are stored without clamping, so values outside 0 to 1 reach the back
            // end unchanged.
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }


        // ----
        /*! \brief Create a new Color Object
            \param color predefined colors of the GraphicsColors enumeration
                         (Black, Blue, Green, Red, White)
        */
        public GraphicsColor(GraphicsColors color)
        {
            // A GraphicsColors value not handled by a case leaves R, G, B and A at 0. That gives
            // fully transparent black, unlike the default constructor, which gives opaque black.
            switch (color)
            {
                case GraphicsColors.Black:
                    {
                        R = 0;
                        G = 0;
                        B = 0;
                        A = 1;
                        break;
                    }
                case GraphicsColors.Blue:
                    {
                        R = 0;
                        G = 0;
                        B = 1;
                        A = 1;
                        break;
                    }
                case GraphicsColors.Green:
                    {
                        R = 0;
                        G = 1;
                        B = 0;
                        A = 1;
                        break;
                    }
                case GraphicsColors.Red:
                    {
                        R = 1;
                        G = 0;
                        B = 0;
                        A = 1;
                        break;
                    }
                case GraphicsColors.White:
                    {
                        R = 1;
                        G = 1;
                        B = 1;
                        A = 1;
                        break;
                    }
            }
        }


        /*! \brief Get/Set the red portion of the color object
        */
        public double R { get; set; }


        /*! \brief Get/Set the green portion of the color object
        */
        public double G { get; set; }


        /*! \brief Get/Set the blue portion of the color object
        */
        public double B { get; set; }


        /*! \brief Get/Set the alpha portion of the color object
        */
        public double A { get; set; }
    }
}
