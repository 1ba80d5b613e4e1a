/*!
  \file
  \brief   GraphicsFont class implementation
*/


// reference GenericGrapicsCompiler Namespace
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief   GraphicsFont Class

       The Font of an object stores all Font informations,
       which are relevant for the text output.
    */
    public class GraphicsFont
    {
        // ######################
        // ### PUBLIC METHODS ###
        // ######################

        /*! \brief Create a new Font Object
            FontName: Helvetica
            FontWeight: normal
            FontSize: 12
        */
        public GraphicsFont()
        {
            // FontSize is given in points according to the FontSize property. The object keeps
            // whatever value it is given, including zero or a negative size.
            FontName = "Helvetica";
            FontWeight = GraphicsFontWeights.Normal;
            FontSize = 12;
        }


        /*! \brief Get/Set the font name of the font object
        */
        public string FontName { get; set; }


        /*! \brief Get/Set the font weight (normal/bold) of the font object
        */
        public GraphicsFontWeights FontWeight { get; set; }


        /*! \brief Get/Set the font size in the default unit (pt)
        */
        public double FontSize { get; set; }
    }
}
