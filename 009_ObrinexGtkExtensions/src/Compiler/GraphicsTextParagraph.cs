/*!
  \file
  \brief   GraphicsTextParagraph class implementation
*/


// reference class GraphicsObject
namespace Obrinex.GtkExtensions.Compiler
{
    using System;


    /*! \brief GraphicsTextParagraph Class

        This class holds a text object which has the coordinates and font
        attributes of ONE text line.
    */
    public class GraphicsTextParagraph : GraphicsObject
    {
        private GraphicsRectangle coordinates;
        private GraphicsBrush     brush;


        // ######################
        // ### PUBLIC METHODS ###
        // ######################

        /*! \brief Create a new GraphicsText instance
            Font: default (see GraphicsFont class)
            Text: string.empty
            Coordinates: none (i.e. x = 0, y = 0)
            Brush: default (see GraphicsSolidColorBrush class)
        */
        public GraphicsTextParagraph()
        {
            // Brush is still null at this point, so the Coordinates setter does not touch any
            // brush. The Brush assignment below then gives the new brush this rectangle as its
            // bounding box.
            Coordinates = new GraphicsRectangle();
            Font = new GraphicsFont();
            Text = string.Empty;
            Brush = new GraphicsSolidColorBrush();
        }


        // #####################
        // ### GET/SET PROPS ###
        // #####################

        /*! \brief Get/Set the font used for the text object
        */
        public GraphicsFont Font { get; set; }


        /*! \brief Get/Set the text of the text object
        */
        public String Text { get; set; }


        /*! \brief Get/Set the GraphicsRectangle coordinates of the text object
        */
        public GraphicsRectangle Coordinates {
            get => coordinates;
            set {
                coordinates = value;
                // The brush receives the same rectangle instance, so later changes to its fields
                // are seen by both objects.
                if (Brush != null)
                    Brush.BoundingBox = value;
            }
        }


        /*! \brief  Get/Set the GraphicsSolidColorBrush Property of the Object
         */
        public override GraphicsBrush Brush {
            get => brush;
            set {
                brush = value;
                // If Coordinates is null here, the BoundingBox setter throws.
                if (brush != null)
                    brush.BoundingBox = Coordinates;
            }
        }
    }
}
