/*
 * Static helpers for center-cropping and resampling textures, and for loading images from files or
 * Resources into textures and sprites. The file loaders build the path by plain string
 * concatenation. Each loader reports success as a bool and hands the result out through a ref
 * parameter.
 */
using System;
using System.IO;
using UnityEngine;


namespace com.dradanor.utils
{
    public class ImageUtils : MonoBehaviour {

        private static bool debugEnable = false;

        // Use this for initialization
        void Awake () {
        }

        /// <summary>
        /// Cuts the largest centered square from mip level 0. For a 300x200 source the size is 200
        /// and the offsets are (300-200)/2 = 50 horizontally and 0 vertically; an odd difference
        /// rounds down. The result is a new mipmapped texture in the source format.
        /// </summary>
        public static void CropTextureToSquare ( Texture2D source, ref Texture2D cropped ) {

            int squareSize = source.width > source.height ? source.height : source.width;
            cropped = new Texture2D ( squareSize, squareSize, source.format, true );
            Color[] pix = source.GetPixels ( ( source.width - squareSize ) / 2, ( source.height - squareSize ) / 2, squareSize, squareSize, 0 );
            cropped.SetPixels ( pix, 0 );
            cropped.Apply ();

        }

        /// <summary>
        /// Samples the source bilinearly once per target pixel. incX reduces to 1/targetWidth, so
        /// pixel i maps to column i % targetWidth and row i / targetWidth. With targetWidth 4, i =
        /// 6 gives u = 2/4 = 0.5 and v = 1/targetHeight, so each sample is taken at a pixel's
        /// lower-left edge and never at u or v of 1.
        /// </summary>
        public static Texture2D ScaleTexture ( Texture2D source, int targetWidth, int targetHeight ) {
            Texture2D texture = new Texture2D ( targetWidth, targetHeight, source.format, true );
            Color[] pixels = texture.GetPixels ( 0 );

            float incX = ( 1.0f / (float)source.width ) * ( ( (float)source.width / targetWidth ) );
            float incY = ( 1.0f / (float)source.height ) * ( ( (float)source.height / targetHeight ) ); 

            for ( int i = 0; i < pixels.Length; i++ ) {   
                pixels [ i ] = source.GetPixelBilinear ( incX * ( (float)i % targetWidth), incY * Mathf.Floor ( i / targetWidth ) );   
            }   

            texture.SetPixels ( pixels, 0 );
            texture.Apply ();

            return texture;  
        }


        public static bool LoadImageAsTextureFromFile ( string path, string fileName, ref Texture2D textureLoaded ) {
            bool success = false;
            // No separator is inserted, so path must end with one, as in "Images/" plus "a.png".
            string filePath = path + fileName;

            if ( debugEnable ) {
                Debug.Log ( "ImageUtils: LoadImageAsTextureFromFile : filePath " + filePath );

            }

            // Cleared first, so a missing, empty or unreadable file leaves the ref null; if
            // decoding fails, the texture stays in the ref but false is returned.
            textureLoaded = null;

            byte[] imageData;

            if ( System.IO.File.Exists ( filePath ) ) {
                try {
                    imageData = File.ReadAllBytes ( filePath );  
                    if  ( imageData.Length > 0 ) {
                        // The 2x2 size is replaced when LoadImage decodes the data.
                        textureLoaded = new Texture2D ( 2, 2, TextureFormat.ETC2_RGBA1, false );
                        bool decoded = textureLoaded.LoadImage ( imageData );
                        success = ( decoded && textureLoaded != null );
                    }
                } catch ( System.IO.IOException e ) {
                    if ( debugEnable ) {
                        Debug.LogWarning ( "ImageUtils: LoadImageAsTextureFromFile : ERROR reading file - " + filePath + " , exception: " + e.Message );
                    }
                }

            } else {
                if ( debugEnable ) {
                    Debug.LogWarning ( "ImageUtils: LoadImageAsTextureFromFile : DOES NOT EXIST filePath " + filePath );
                }
            }

            imageData = null;

            if ( debugEnable ) {
                Debug.Log ( "ImageUtils: LoadImageAsTextureFromFile : success: " + success );
            }

            if ( debugEnable && success ) {
                Debug.Log ( "ImageUtils: LoadImageAsTextureFromFile : width: " + textureLoaded.width.ToString() + " , height: " + textureLoaded.height.ToString() );
            }

            return success;
        }

        public static bool LoadImageAsSpriteFromFile ( string path, string fileName, ref Sprite spriteFetched ) {
            bool success = false;
            string filePath = path + fileName;

            if ( debugEnable ) {
                Debug.Log ( "ImageUtils: LoadImageFromFile : filePath " + filePath );
            }

            // Unlike the texture loader, the ref is not cleared, so a missing or empty file leaves
            // the caller's previous sprite in place.
            Texture2D texturePhoto = null;

            byte[] imageData;

            if ( System.IO.File.Exists ( filePath ) ) {
                try {
                    imageData = File.ReadAllBytes ( filePath );  
                    if  ( imageData.Length > 0 ) {
                        texturePhoto = new Texture2D ( 2, 2, TextureFormat.ETC2_RGBA1, false );
                        bool decoded = texturePhoto.LoadImage ( imageData );


                        // The sprite is built even when decoding fails, so the ref can receive a
                        // sprite while false is returned. It spans the whole texture, with a
                        // centered pivot and 100 pixels per unit.
                        spriteFetched = Sprite.Create ( texturePhoto, new Rect ( 0, 0, texturePhoto.width, texturePhoto.height ), new Vector2 ( 0.5f, 0.5f ), 100 );
                        success = ( decoded && imageData.Length > 0 );

                    }
                } catch ( System.IO.IOException e ) {
                    if ( debugEnable ) {
                        Debug.LogWarning ( "ImageUtils: LoadImageFromFile : ERROR reading file - " + filePath + " , exception: " + e.Message );
                    }
                }

            } else {
                if ( debugEnable ) {
                    Debug.LogWarning ( "ImageUtils: LoadImageFromFile : DOES NOT EXIST filePath " + filePath );
                }
            }

            imageData = null;

            if ( debugEnable ) {
                Debug.Log ( "ImageUtils: LoadImageFromFile : success: " + success );
            }

            if ( debugEnable && success ) {
                Debug.Log ( "ImageUtils: LoadImageFromFile : width: " + texturePhoto.width.ToString() + " , height: " + texturePhoto.height.ToString() );
            }


            return success;
        }

        public bool LoadImageAsSpriteFromResources( string folder, string fileName, 
                                                    ref Sprite spriteFetched ) {

            // Everything from the first dot on is dropped, because Resources paths carry no
            // extension: "cover.v2.png" becomes "cover".
            string assetName = fileName.Split('.')[0];
            // A null or empty folder loads from the Resources root.
            string fullPath = string.IsNullOrEmpty( folder ) ? assetName : ( folder + "/" + assetName );
            spriteFetched = Resources.Load(fullPath, typeof(Sprite)) as Sprite;

            // Null when the asset is missing or is not a Sprite.
            bool success = (spriteFetched != null);

            if ( debugEnable ) {
                Debug.Log ( this.gameObject.name + " : LoadPhotoAsSprite( " + assetName + " ) : fullPath : " + fullPath + " - success: " + success );
            }

            return success;

        }

    
    } // EOF - ImageUtils
} // EON - com.dradanor.utils
