// Stand-in for Xamarin.Forms.GoogleMaps: the camera types and the map's event arguments.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }
        /// <summary>
        /// Bearing and Tilt have no constructor argument in this stub, so they are always 0, while
        /// the library's CameraPosition can also be given a bearing and a tilt.
        /// </summary>
        public double Bearing { get; }
        public double Tilt { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition camera)
        {
            Camera = camera;
        }

        internal CameraPosition Camera { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(cameraPosition);
        }

        public static CameraUpdate NewPositionZoom(Position position, double zoomLv)
        {
            return new CameraUpdate(new CameraPosition(position, zoomLv));
        }
    }

    /// <summary>The visible quadrilateral; north up, so Near* is the south edge and Far* the north edge.</summary>
    public sealed class MapRegion
    {
        internal MapRegion(Position nearLeft, Position nearRight, Position farLeft, Position farRight)
        {
            NearLeft = nearLeft;
            NearRight = nearRight;
            FarLeft = farLeft;
            FarRight = farRight;
        }

        public Position NearLeft { get; }
        public Position NearRight { get; }
        public Position FarLeft { get; }
        public Position FarRight { get; }
    }

    public sealed class CameraMovingEventArgs : EventArgs
    {
        internal CameraMovingEventArgs(CameraPosition position)
        {
            Position = position;
        }

        public CameraPosition Position { get; }
    }

    public sealed class CameraIdledEventArgs : EventArgs
    {
        internal CameraIdledEventArgs(CameraPosition position)
        {
            Position = position;
        }

        public CameraPosition Position { get; }
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        internal PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
        public bool Handled { get; set; }
    }
}
