/*!
  \file
  \brief   Graphics Transformation implementation
*/


// no reference
namespace Obrinex.GtkExtensions.Compiler
{
    /*! \brief GraphicsTransformation Abstract Class

       This abstract Class forms a OOP-Interface to all other object in
       GenericGraphicsCompiler
    */
    public abstract class GraphicsTransformation
    {}


    /*! \brief GraphicsTranslate Class

       class to offset a Graphics Object
    */
    public class GraphicsTranslate : GraphicsTransformation
    {
        /*! \brief Create a new Transformation group for translation

            x offset: 0
            y offset: 0
        */
        public GraphicsTranslate() : this(0, 0)
        {}


        /*! \brief Create a new Transformation group for translation

            \param x_offset x offset in default unit (pix)
            \param y_offset y offset in default unit (pix)
        */
        public GraphicsTranslate(double x_offset, double y_offset)
        {
            // Offsets are in the default unit named in the constructor description; the translator
            // decides how to apply them.
            XOffset = x_offset;
            YOffset = y_offset;
        }


        /*! \brief get/set x offset in default unit (pix)
        */
        public double XOffset { get; set; }


        /*! \brief get/set y offset in default unit (pix)
        */
        public double YOffset { get; set; }
    }


    /*! \brief GraphicsRotate Class

       class to rotate a Graphics Object
    */
    public class GraphicsRotate : GraphicsTransformation
    {
        /*! \brief Create a new Transformation group for rotation

            angle: 0
        */
        public GraphicsRotate() : this(0)
        {}


        /*! \brief Create a new Transformation group for rotation

            \param angle_degree rotation angle in degree
        */
        public GraphicsRotate(double angle_degree)
        {
            // The angle is stored in degrees, like the arc angles. Any conversion to radians is
            // left to the back end.
            AngleDegree = angle_degree;
        }


        /*! \brief get/set rotation angle in degree (default)
        */
        public double AngleDegree { get; set; }
    }


    /*! \brief GraphicsScale Class

       class to scale a Graphics Object
    */
    public class GraphicsScale : GraphicsTransformation
    {
        /*! \brief Create a new Transformation group for scaling

            x scale: 1
            y scale: 1
        */
        public GraphicsScale() : this(1, 1)
        {}


        /*! \brief Create a new Transformation group for scaling

            \param x_scale x scale
            \param y_scale y scale
        */
        public GraphicsScale(double x_scale, double y_scale)
        {
            // The default of 1 leaves sizes unchanged, and a scale of 0 collapses that axis.
            XScale = x_scale;
            YScale = y_scale;
        }


        /*! \brief get/set x scale
        */
        public double XScale { get; set; }


        /*! \brief get/set y scale
        */
        public double YScale { get; set; }
    }
}
