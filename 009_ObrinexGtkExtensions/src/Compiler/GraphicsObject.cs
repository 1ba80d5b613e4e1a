/*!
  \file
  \brief   GraphicsObject abstract class implementation
*/


namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsObject Abstract Class

        This abstract Class forms a OOP-Interface to all other objects used in
        GenericGraphicsCompiler. The Interface provides the most common
        functionality for all objects, which is the GraphicsBrush property
    */
    public abstract class GraphicsObject
    {
        /*! \brief Get/Set the GraphicsBrush Property of the Object
        */
        public abstract GraphicsBrush Brush { get; set; }
    }
}
