/*!
  \file
  \brief   GraphicsImage class implementation
*/


// reference classes GrapicsObject and GraphicsRectangle
namespace Obrinex.GtkExtensions.Compiler
{
    using System;
    using System.IO;
    using Obrinex.Common;


    /*! \brief GraphicsImage Class

        GraphicsImage holds a bitmap and the coordinates/location where the
        bitmap is displayed.
    */
    public class GraphicsImage : GraphicsObject, IDisposable
    {
        private string file_name = string.Empty;


        // #####################
        // ### CONSTRUCTOR(S) ##
        // #####################

        /*! \brief Create an Instance of the GraphicsImage class
            Bitmap: none
            Coordinates: none (i.e. 0, 0)
        */
        public GraphicsImage()
        {
            // Until FileName is set, Bitmap and ImageSurface are null and ImageWidth and
            // ImageHeight are 0.
            Coordinates = new GraphicsRectangle();
        }


        /*! \brief <c>IDisposable</c> implementation
        */
        public void Dispose()
        {
            if (ImageSurface != null)
            {
                // Both resources are released and then set to null, so calling Dispose a second
                // time does nothing to them.
                ImageSurface.Dispose();
            }
            if (Bitmap != null)
            {
                Bitmap.Dispose();
            }
            ImageSurface = null;
            Bitmap = null;
            try
            {
                // Dispose deletes the file given in FileName from disk. The image therefore acts
                // as the owner of that file, and the file is gone after disposal.
                if (string.IsNullOrEmpty(file_name))
                {
                    return;
                }
                if (!File.Exists(file_name))
                {
                    return;
                }
                File.Delete(file_name);
            }
            catch (Exception e)
            {
                // A failed delete is only logged, so Dispose never throws because of the file.
                Console.WriteLine("Cannot delete graphics resource {0}: {1}", file_name, e);
            }
        }


        /*! \brief Get/Set the Bitmap containing the image data
        */
        public Bitmap Bitmap { get; private set; }


        /// <summary>
        /// This surface is loaded from the same file as Bitmap and is disposed together with it.
        /// </summary>
        public Cairo.ImageSurface ImageSurface {
            get;
            private set;
        }


        /*! \brief Get the Width of the Bitmap (Read-Only)
            \sa Bitmap
        */
        public double ImageWidth { get; private set; }


        /*! \brief Get the Height of the Bitmap (Read-Only)
            \sa Bitmap
        */
        public double ImageHeight { get; private set; }


        /*! \brief Get/Set the Coordinates of the Bitmap
        */
        public GraphicsRectangle Coordinates { get; set; }


        /*! \brief  Set filename and automatically load bitmap
         *
         *  This setter property will automatically set the
         *  Bitmap, ImageWidth and ImageHeight properties
         *  when there is a valid image file and is the
         *  recommended way to use the Bitmap property.
         */
        public string FileName
        {
            set
            {
                // The path is stored before loading, so even if the load below throws, Dispose
                // will still try to delete this file.
                file_name = value;
                // Setting FileName again replaces Bitmap and ImageSurface without disposing the
                // old ones.
                Bitmap = new Bitmap(value);
                ImageSurface = new Cairo.ImageSurface(value);
                ImageWidth = Bitmap.Width;
                ImageHeight = Bitmap.Height;
            }
        }


        /*! \brief Overrides the GraphicsBrush object

            Images should not normally be overlaid with brushes and
            the brush should normally not be used.
            */
        public override GraphicsBrush Brush { get; set; }
    }
}
