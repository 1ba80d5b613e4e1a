/*!
  \file
  \brief   GraphicsGroup class implementation
*/


// reference classes GrapicsObject and GraphicsShape
namespace Obrinex.GtkExtensions.Compiler
{
    using System.Collections.Generic;


    /*! \brief GraphicsGroup Class

        GraphicsGroup is a container class for other graphical objects,
        shapes and text.
        Two special properties forms a transformation group to the contained
        objects.
        TransformGroup: is a GraphicsTransformation object which tranforms all
                        objects with a specific transformatio, such as
                        translation, rotation, etc.
        ClipRegion:     is a GraphicsShape which cuts all graphical objects
                        when used for SetClip
    */
    public class GraphicsGroup : GraphicsObject
    {
        /*! \brief Create a new GraphicsGroup instance

            Transformation group: None
            ClipRegion: none
        */
        public GraphicsGroup()
        {
            // Children has a private setter, so the list object never changes; callers add and
            // remove items on it directly.
            Children = new List<GraphicsObject>();
            TransformGroup = new List<GraphicsTransformation>();
            // An opacity of 1 leaves the children as they are. Each child is blended on its own,
            // so overlapping children show their edges.
            Opacity = 1;
            // A null ClipRegion is still passed to the translator's SetClip during traversal.
            ClipRegion = null;
        }


        /*! \brief Add a new graphics element to the GraphicsGroup instance
        */
        public List<GraphicsObject> Children { get; private set; }


        /*! \brief Add a new transformation to the transformation group
             used by GraphicsObjects.
        */
        public List<GraphicsTransformation> TransformGroup { get; set; }


        /*! \brief Use a GraphicsShape to define an region for cliping subsequent
             graphics
        */
        public GraphicsShape ClipRegion { get; set; }


        /*! \brief Overall opacity of child objects

            Disclaimer: Overall prerendering of child objects or child groups
                        will be exactly rendered, per se, not as a whole group.
                        That is why child objects share apparent disturbing
                        artifacts at overlap edges.
        */
        public double Opacity { get; set; }


        /*! \brief Get/Set the GraphicsBrush Property of the object
        */
        public override GraphicsBrush Brush { get; set; }
    }
}
