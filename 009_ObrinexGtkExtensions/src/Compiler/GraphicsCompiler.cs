/*!
  \file
  \brief   GraphicsCompiler class implementation
*/


/*! \brief   GraphicsCompiler Namespace


  The GraphicsCompiler defines the visual tree from a generic graphics
  definition
*/
namespace Obrinex.GtkExtensions.Compiler
{
    using System;
    using Obrinex.Unix;


    /*! \brief   GraphicsCompiler Class

        The GraphicsCompiler defines the visual tree from a generic graphics
        definition.
    */
    public class GraphicsCompiler : IDisposable
    {
        /*! \brief   Create a new GraphicsCompiler Object

        The GraphicsCompiler defines the visual tree from a generic graphics
        definiton.

        \param graphics The visual tree structure (\sa GraphicsObject)
        \param translator The generic graphic compiler (\sa GenericCompiler) to be
                          used to "translate" the visual tree into the target
                          system
        */
        public GraphicsCompiler(GraphicsObject visual_tree,
                                GenericGraphicCompiler translator)
        {
            // Both references are stored as given and are not checked for null here; a null tree
            // is reported only when traversal starts, and a null translator fails on the first
            // call into it.
            Translator = translator;
            VisualTree = visual_tree;
        }


        /*! \brief   Traverse visual tree via recursive helper functions
         */
        public void TraverseVisualTree()
        {
            // The walk is depth first in list order, so later children are drawn over earlier
            // ones.
            TraverseVisualTree(VisualTree);
        }
        private void TraverseVisualTree(GraphicsObject graphics)
        {
            // An empty slot in a group's child list also lands here and stops the whole traversal
            // with an exception.
            if (graphics == null)
            {
                throw new Exception(Catalog.GetString("The Graphics Object is not set."));
            }
            // The checks test concrete types one by one; a GraphicsObject of any other type is
            // skipped without a call to the translator.
            if (graphics is GraphicsGroup graphics_group)
            {
                HandleGraphicsGroup(graphics_group);
            }
            else if (graphics is GraphicsText graphics_text)
            {
                HandleGraphicsText(graphics_text);
            }
            else if (graphics is GraphicsTextParagraph graphics_text_paragraph)
            {
                HandleGraphicsTextParagraph(graphics_text_paragraph);
            }
            else if (graphics is GraphicsImage graphics_image)
            {
                HandleGraphicsImage(graphics_image);
            }
            else if (graphics is GraphicsShape graphics_shape)
            {
                HandleGraphicsShape(graphics_shape);
            }
        }
        private void HandleGraphicsGroup(GraphicsGroup group)
        {
            // Each SaveContext pushed here is matched by the RestoreContext at the end of this
            // method, so opacity, transformations and clip set for this group do not leak into its
            // siblings.
            Translator.SaveContext();
            Translator.PushAlpha(group.Opacity);
            // The transformations are applied before the children are visited, so every child and
            // every nested group is drawn in the transformed space.
            Translator.SetTransformations(group.TransformGroup);
            // The clip cuts all children; the RestoreContext below discards it again.
            Translator.SetClip(group.ClipRegion);
            foreach (GraphicsObject graphics in group.Children)
            {
                TraverseVisualTree(graphics);
            }
            Translator.PopAlpha();
            Translator.RestoreContext();
        }
        private void HandleGraphicsText(GraphicsText text)
        {
            Translator.DrawText(text);
        }
        private void HandleGraphicsTextParagraph(GraphicsTextParagraph paragraph)
        {
            Translator.DrawTextParagraph(paragraph);
        }
        private void HandleGraphicsImage(GraphicsImage image)
        {
            Translator.DrawImage(image);
        }
        private void HandleGraphicsShape(GraphicsShape shape)
        {
            // The current path is reset for every shape, even one with neither brush nor pen,
            // which is then skipped without drawing.
            Translator.NewPath();
            if (shape.Brush != null ||
                shape.Pen   != null)
            {
                Translator.NewPath();
                // A GraphicsShapePath matches none of these types, so only ClosePath and the
                // stroke or fill steps below run for it.
                if (shape is GraphicsShapeLine line)
                {
                    Translator.DrawLine(line);
                }
                else if (shape is GraphicsShapeRectangle rectangle)
                {
                    Translator.DrawRectangle(rectangle);
                }
                else if (shape is GraphicsShapeCircle circle)
                {
                    Translator.DrawCircle(circle);
                }
                else if (shape is GraphicsShapePolygone polygone)
                {
                    Translator.DrawPolygone(polygone);
                }
                else if (shape is GraphicsShapeArc arc)
                {
                    Translator.DrawArc(arc);
                }
                if (shape.IsClosed)
                {
                    Translator.ClosePath();
                }
                // This save and restore pair limits the pen and brush settings to this one shape.
                Translator.SaveContext();
                if ((shape.Brush == null) &&
                    (shape.Pen   != null))
                {
                    Translator.SetStroke(shape.Pen);
                    Translator.Stroke();
                }
                else if (shape.Brush != null &&
                         shape.Pen   != null)
                {
                    // The fill keeps the path so that the stroke below can reuse it; so the
                    // outline is painted over the fill.
                    Translator.SetFill(shape.Brush);
                    Translator.FillPreserve();
                    Translator.SetStroke(shape.Pen);
                    Translator.Stroke();
                }
                else
                {
                    // The outer condition makes this branch reachable only with a brush and no
                    // pen.
                    Translator.SetFill(shape.Brush);
                    Translator.Fill();
                }
                Translator.RestoreContext();
            }
        }
        public void Dispose()
        {
            // Only the images in the tree are disposed; groups are walked for them and shapes and
            // text are left alone.
            DisposeVisualTree(VisualTree);
        }
        private void DisposeVisualTree(GraphicsObject graphics)
        {
            // Null entries are skipped here, unlike in TraverseVisualTree, which throws on them.
            if (graphics == null)
            {
                return;
            }
            if (graphics is GraphicsImage image)
            {
                image.Dispose();
            }
            else if (graphics is GraphicsGroup group)
            {
                // Nested groups are handled by recursion, so images at any depth are disposed.
                foreach (GraphicsObject item in group.Children)
                {
                    DisposeVisualTree(item);
                }
            }
        }


        // #################
        // ### PROPERTIES ##
        // #################

        /*! \brief Visual Element Tree to define the Output
         */
        private GraphicsObject VisualTree { get; set; }

        /*! \brief Generic Graphic Compiler to translate the Visual Element Tree
         */
        private GenericGraphicCompiler Translator { get; set; }
    }
}
