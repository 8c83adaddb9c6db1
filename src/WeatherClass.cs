/*
 * Plain property classes that JSON answers are read into. WeatherClass nests one class for each
 * level of its query, results and channel path, down to city, coordinates, current temperature and
 * temperature unit; GoogleMapPlaceClass holds the list of place suggestion texts.
 */
using System.Collections.Generic;

namespace ClockMaker
{
    // Weather service answer (query.results.channel), read by Newtonsoft and kept by ServiceStack.
    public class WeatherClass
    {
        public QueryInfo Query { get; set; }

        public class QueryInfo
        {
            public ResultsInfo Results { get; set; }
        }

        public class ResultsInfo
        {
            public ChannelInfo Channel { get; set; }
        }

        public class ChannelInfo
        {
            public string LastBuildDate { get; set; }
            public LocationInfo Location { get; set; }
            public ItemInfo Item { get; set; }
            public UnitsInfo Units { get; set; }
        }

        public class LocationInfo
        {
            public string City { get; set; }
            public string Country { get; set; }
            public string Region { get; set; }
        }

        public class ItemInfo
        {
            /// <summary>
            /// Coordinates and temperature stay strings as received, so any arithmetic on them
            /// needs parsing first.
            /// </summary>
            public string Lat { get; set; }
            public string Long { get; set; }
            public ConditionInfo Condition { get; set; }
        }

        public class ConditionInfo
        {
            public string Temp { get; set; }
        }

        public class UnitsInfo
        {
            public string Temperature { get; set; }
        }
    }

    // Places autocomplete answer.
    public class GoogleMapPlaceClass
    {
        public List<Prediction> Predictions { get; set; }
    }

    public class Prediction
    {
        public string Description { get; set; }
    }
}
