using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ColorConvert
{
    public static class GetFrame
    {
        
              
        public static BitmapFrame GetBitmapFrame(BitmapSource bms, BitmapSource thumbnail,
       BitmapMetadata wpfMetadata, ReadOnlyCollection<ColorContext> contexts)
        {

            ReadOnlyCollection<ColorContext> myContext = null;
                        
            if (contexts != null)
            {
                bool isNotCmyk = contexts.Any();
                if (isNotCmyk)
                {
                    // Only the first colour context is kept, so a frame always carries at most one
                    // profile. An empty collection leaves the frame without any profile.
                    myContext = new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { contexts[0] });
                }
            }
            // no delayCreation and no cacheOnLoad
            BitmapFrame myFrame = BitmapFrame.Create(bms, thumbnail, wpfMetadata, myContext); // Passes the image/thumbnail/metdata along.
            // Freezing makes the frame read-only and lets other threads use it.
            myFrame.Freeze();
            return myFrame;

        }

        public static BitmapFrame GetBitmapFrame(BitmapSource bms, BitmapSource thumbnail,
       BitmapMetadata wpfMetadata, ColorContext contexts)
        {
          
            ReadOnlyCollection<ColorContext> myContext = null;
            if (contexts != null)
            {
              
                if (contexts != null)
                {
                  
                    // A single context is wrapped so it can be passed to the same
                    // BitmapFrame.Create overload as the collection version.
                    myContext = new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { contexts });
                }
            }
            // no delayCreation and no cacheOnLoad
            BitmapFrame myFrame = BitmapFrame.Create(bms, thumbnail, wpfMetadata, myContext); // Passes the image/thumbnail/metdata along.
            myFrame.Freeze();
            return myFrame;

        }





        public static BitmapFrame GetNewFrame(ColorContext destinationFrameColorContexts, BitmapMetadata destinationFrameMetadata, BitmapSource bms
             , bool isFormatConverted)
        {

            ReadOnlyCollection<ColorContext> colorContext = null;
            BitmapMetadata wpfMetadata = null;

            // When the pixel format was converted, the source profile no longer matches the
            // pixels, so it is replaced and the destination context and metadata are both dropped.
            if (isFormatConverted)
            {
                // the pixel format was converted, so the output gets a Bgr24 color context
                colorContext = new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { new ColorContext(System.Windows.Media.PixelFormats.Bgr24) });
            }
            else
            {
                if (destinationFrameColorContexts != null)
                {
                    // This ensures that the same color profile is used in the output.

                    colorContext = new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { destinationFrameColorContexts });

                }
                if (destinationFrameMetadata != null)
                {
                    // Assigning a reference cannot throw, so these handlers never run and the
                    // metadata is always passed through as given.
                    try
                    {
                        wpfMetadata = destinationFrameMetadata;
                    }
                    catch (FileFormatException)
                    {
                        wpfMetadata = null; // Nullify the metadata so we know not to include it in the BitmapFrame.
                    }
                    catch (ArgumentException)
                    {
                        wpfMetadata = null;
                    }
                    catch (Exception)
                    {
                        wpfMetadata = null; // Nullify the metadata so we know not to include it in the BitmapFrame.
                    }
                }


            }


            // The thumbnail is rebuilt from the final pixels so it matches the image that is
            // saved.
            BitmapSource thumbnail = Thumbnail.GenerateThumb(bms);

            try
            {
                BitmapFrame myFrame = BitmapFrame.Create(bms, thumbnail, wpfMetadata, colorContext); // Passes the image/thumbnail/metdata along.
                myFrame.Freeze();
                // Setting the locals to null after freezing has no effect on the returned frame.
                bms = null;
                thumbnail = null;
                wpfMetadata = null;
                colorContext = null;
                return myFrame;

            }
            catch (Exception e)
            {
                // Any creation failure is wrapped with a general message and the original is kept
                // as the inner exception.
                throw new Exception("Cannot create bitmap", e);
            }
        }

        public static BitmapFrame GetNewFrame(ColorContext destinationFrameColorContexts, BitmapSource bms
          , bool isFormatConverted)
        {

            ReadOnlyCollection<ColorContext> colorContext = null;

            if (isFormatConverted)
            {
                // the pixel format was converted, so the output gets a Bgr24 color context
                colorContext = new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { new ColorContext(System.Windows.Media.PixelFormats.Bgr24) });
            }
            else
            {
                if (destinationFrameColorContexts != null)
                {
                    // This ensures that the same color profile is used in the output.

                    colorContext = new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { destinationFrameColorContexts });

                }
               

            }
            BitmapSource thumbnail = Thumbnail.GenerateThumb(bms);

            try
            {
                // This overload never embeds metadata, even when the format was not converted.
                BitmapFrame myFrame = BitmapFrame.Create(bms, thumbnail, null, colorContext); // Passes the image/thumbnail along, without metadata.
                myFrame.Freeze();
                bms = null;
                thumbnail = null;
                colorContext = null;
                return myFrame;

            }
            catch (Exception e)
            {
                throw new Exception("Cannot create bitmap", e);
            }
        }

    }
}
