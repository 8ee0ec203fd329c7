using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using Yandex.Disk.WP.Portable.Types;

namespace Yandex.Disk.WP.Utils
{
    public static class ImgHelpers
    {
        /// <summary>
        /// Scales uniformly by the smaller ratio so the result fits inside both limits. Example:
        /// 400x300 into 200x200 gives ratios 0.5 and 0.667, so 0.5 is used and the result is
        /// 200x150. Zero current sizes give infinite ratios.
        /// </summary>
        public static ImageSize GetNewSize(int curHeight, int curWidth, double maxH, double maxW)
        {
            double heightProportion = maxH / curHeight;
            double widthProportion = maxW / curWidth;

            double prop = Math.Min(heightProportion, widthProportion);

            int newHeight = (int)(curHeight * prop);
            int newWidth = (int)(curWidth * prop);
            return new ImageSize() { Height = newHeight, Width = newWidth };
        }

        /// <summary>
        /// Recursive: the album's own pictures come first, then the pictures of every sub-album,
        /// depth first. A null album yields an empty list.
        /// </summary>
        public static List<Picture> GetAllPicturesFromAlbum(PictureAlbum album)
        {
            if (album == null) return new List<Picture>();
            var all = new List<Picture>(album.Pictures);
            foreach (var pictureAlbum in album.Albums)
            {
                all.AddRange(GetAllPicturesFromAlbum(pictureAlbum));
            }
            return all;
        }
        /// <summary>
        /// Sub-albums are added before their parent, so the list is flattened in post-order.
        /// </summary>
        public static List<PictureAlbum> GetAllPictureAlbums(PictureAlbumCollection root)
        {
            var list = new List<PictureAlbum>();
            foreach (var album in root)
            {
                if (album.Albums.Count > 0)
                {
                    list.AddRange(GetAllPictureAlbums(album.Albums));
                }
                list.Add(album);
            }
            return list;
        }


        /// <summary>
        /// Renders the image rotated about its centre, then scaled by the coverage factor so the
        /// rotated picture still fills the whole canvas with no empty corners.
        /// </summary>
        public static WriteableBitmap GenerateConstrainedBitmap(BitmapImage sourceImage, int pixelWidth, int pixelHeight, double rotation)
        {
            //determine what the minimum scale would be for this bitmap based on the angle
            double coverage = CalculateConstraintScale(rotation, pixelWidth, pixelHeight);

            //build up the transforms to be applied to the UI element
            TransformGroup transform = new TransformGroup();

            RotateTransform rotationTransform = new RotateTransform
            {
                Angle = rotation,
                CenterX = pixelWidth / 2.0,
                CenterY = pixelHeight / 2.0
            };
            // Rotation goes before scaling in the group. Both use the same centre, so the order
            // only matters if the centres differ.
            transform.Children.Add(rotationTransform);
            ScaleTransform coverageTransform = new ScaleTransform
            {
                ScaleX = coverage,
                ScaleY = coverage,
                CenterX = pixelWidth / 2.0,
                CenterY = pixelHeight / 2.0
            };
            transform.Children.Add(coverageTransform);

            //build object to apply the transforms to that matches rendering canvas size
            Image renderImage = new Image();
            renderImage.Stretch = Stretch.Fill;
            renderImage.Width = pixelWidth;
            renderImage.Height = pixelHeight;
            renderImage.Source = sourceImage;
            // Forces layout so Render sees the set size and source.
            renderImage.UpdateLayout();

            WriteableBitmap writableRenderedBitmap = new WriteableBitmap(pixelWidth, pixelHeight);

            writableRenderedBitmap.Render(renderImage, transform);
            // Invalidate is needed for the rendered pixels to show up.
            writableRenderedBitmap.Invalidate();
            return writableRenderedBitmap;
        }

        /// <summary>
        /// Returns the factor that grows the rotated rectangle until it covers the original box,
        /// which is at least 1. Example: a square at 45 degrees needs its half-side to reach the
        /// box's corner at half-side*sqrt(2), so the scale is about 1.414. At 0 degrees it returns 1.
        /// </summary>
        public static double CalculateConstraintScale(double rotation, int pixelWidth, int pixelHeight)
        {
            double scale;
            const double degToRadMultiplier = Math.PI / 180;

            //convert to radians
            double angleInRadians = rotation * degToRadMultiplier;

            //get some easy to use variables... assumes we're always measuring from the center
            double halfWidth = pixelWidth / 2.0;
            double halfHeight = pixelHeight / 2.0;

            //pythagorean theorm to get radius, also the length of the line from the corner of the layout to the center
            double radius = Math.Sqrt((halfWidth * halfWidth) + (halfHeight * halfHeight));

            //determine the angle between the layout's diagonal and non-diagonal
            //since we're dealing with a rectangle (not a square) this is not constant
            double cornerAngle = Math.Atan(halfHeight / halfWidth);
            // The second diagonal. Together with the first, it covers all four corners by
            // symmetry.
            double cornerAngle2 = Math.Atan(halfHeight / -halfWidth);

            //apply the rotation of the layout to these corner angles
            cornerAngle += angleInRadians;
            cornerAngle2 += angleInRadians;

            //calculate horizontal and vertical of beginning point based on angle and radius
            double tlXLength = Math.Abs(radius * Math.Cos(cornerAngle));
            double tlYLength = Math.Abs(radius * Math.Sin(cornerAngle));
            double blXLength = Math.Abs(radius * Math.Cos(cornerAngle2));
            double blYLength = Math.Abs(radius * Math.Sin(cornerAngle2));

            //compare the horizontal and vertical points to see which is greater, we only care about the greatest
            tlXLength = Math.Max(tlXLength, blXLength);
            tlYLength = Math.Max(tlYLength, blYLength);

            double widthDiff = tlXLength - halfWidth;
            double heightDiff = tlYLength - halfHeight;

            //if the width diff is greater, that means we need to constrain based on width
            //the same applies to height if the heightDiff is greater
            if (widthDiff > heightDiff)
            {
                // The dimension that overflows more decides the scale, so both are covered.
                scale = tlXLength / halfWidth;
            }
            else
            {
                scale = tlYLength / halfHeight;
            }

            return scale;
        }
    }
}
