/*!
  \file
  \brief   GraphicsBrush abstract class implementation
*/


// reference class GraphicsRectangle
namespace Obrinex.GtkExtensions.Compiler
{
    using System;


    /*! \brief GraphicsBrush Abstract Class

       This abstract class is the base of all brushes. It stores the bounding
       box of the object the brush is applied to.
    */
    public abstract class GraphicsBrush
    {
        private GraphicsRectangle bounding_box;


        /*! \brief Get/Set the bounding box of the brush

            Reading an unset bounding box or setting a null value throws an
            exception.
        */
        public GraphicsRectangle BoundingBox
        {
            get
            {
                // Each shape's Brush setter assigns a bounding box at once, so this throws mainly
                // for a brush that has not yet been given to an object.
                if (bounding_box == null)
                {
                    throw new Exception("GraphicsBrush - BoundingBox property is not set.");
                }
                return bounding_box;
            }
            set
            {
                // Because null is rejected, an owner must never pass a missing box on to its
                // brush. GraphicsTextParagraph does so if its Brush is set while Coordinates is
                // still null.
                if (value == null)
                {
                    throw new Exception("GraphicsBrush - BoundingBox property don't access null value.");
                }
                bounding_box = value;
            }
        }
    }
}
