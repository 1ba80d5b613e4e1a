/*!
  \file
  \brief   GraphicsText class implementation
*/


// reference class GraphicsObject
namespace Obrinex.GtkExtensions.Compiler
{
    using System;


    /*! \brief GraphicsText Class

        This class holds ONE text line with its position (upper left corner),
        its font and the maximum width after which the text is cut with "...".
    */
    public class GraphicsText : GraphicsObject
    {
        /*! \brief Create a new GraphicsText instance
            Font: default (see GraphicsFont class)
            Text: string.empty
            Position: (0, 0)
            MaxWidth: -1 (the text is never cut)
            Brush: default (see GraphicsSolidColorBrush class)
        */
        public GraphicsText()
        {
            Font = new GraphicsFont();
            Text = string.Empty;
            Position = new GraphicsPoint();
            MaxWidth = -1;
            Brush = new GraphicsSolidColorBrush();
        }


        /*! \brief Get/Set the font used for the text object
        */
        public GraphicsFont Font { get; set; }


        /*! \brief Get/Set the text of the text object
        */
        public String Text { get; set; }


        /*! \brief Get/Set the upper left corner of the text
        */
        public GraphicsPoint Position { get; set; }


        /*! \brief Get/Set the maximum width of the text; a negative value
                   turns cutting off
        */
        public double MaxWidth { get; set; }


        /*! \brief Get/Set whether the text is underlined
        */
        public bool UnderLine { get; set; }


        /*! \brief Get/Set the GraphicsBrush the text is filled with
        */
        public override GraphicsBrush Brush { get; set; }
    }
}
