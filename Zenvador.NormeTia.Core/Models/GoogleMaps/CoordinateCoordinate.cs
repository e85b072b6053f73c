/*
 * Two union-like structs for coordinates, where a value may be a single number or a list.
 * CoordinateCoordinate holds a double or a list of doubles, and GeometryCoordinate holds a double
 * or a list of CoordinateCoordinate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Zenvador.NormeTia.Core.Models.GoogleMaps
{
    /// <summary>
    /// Double Array Struct (Class)
    /// </summary>
    public struct CoordinateCoordinate
    {
        /// <summary>
        /// Each implicit operator below sets exactly one of these two fields and leaves the other
        /// null.
        /// </summary>
        public double? Double;
        public List<double> DoubleArray;

        public static implicit operator CoordinateCoordinate(double Double) => new CoordinateCoordinate { Double = Double };
        public static implicit operator CoordinateCoordinate(List<double> DoubleArray) => new CoordinateCoordinate { DoubleArray = DoubleArray };

    }

    /// <summary>
    /// Array of Anything Struct (Class)
    /// </summary>
    public struct GeometryCoordinate
    {
        /// <summary>
        /// As with CoordinateCoordinate, each implicit operator fills only one field; for example,
        /// assigning 2.5 sets Double and leaves AnythingArray null.
        /// </summary>
        public List<CoordinateCoordinate> AnythingArray;
        public double? Double;

        public static implicit operator GeometryCoordinate(List<CoordinateCoordinate> AnythingArray) => new GeometryCoordinate { AnythingArray = AnythingArray };
        public static implicit operator GeometryCoordinate(double Double) => new GeometryCoordinate { Double = Double };

    }
}
