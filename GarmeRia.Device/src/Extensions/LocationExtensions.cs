/*
 * Converts locations between the app's Location model and Xamarin.Essentials.Location, and turns a
 * LocationResponse into a success check, a location message or an error message. ToLocationEvent
 * and ToLocationErrorEvent branch on the same Success test, so for any response exactly one of
 * them returns non-null.
 */
using System;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;

namespace GarmeRia.Device.Extensions
{
    public static class LocationExtensions
    {
        /// <summary>
        /// Altitude is not copied, and Time comes back in UTC through Timestamp.UtcDateTime.
        /// </summary>
        public static Location GetGarmeRiaLocation(this Xamarin.Essentials.Location xamLoc )
        {
            return new Location
            {
                AccuracyMeters = xamLoc.Accuracy,
                Latitude = xamLoc.Latitude,
                Longitude = xamLoc.Longitude,
                Time = xamLoc.Timestamp.UtcDateTime
            };
        }

        public static Xamarin.Essentials.Location GetXamarinLocation( this Location maLoc )
        {
            // With no Time, the result carries default(DateTimeOffset), which is
            // DateTimeOffset.MinValue.
            var timestamp = default( DateTimeOffset );

            if ( maLoc.Time.HasValue )
            {
                // The offset follows the DateTime's Kind. A UTC time, such as the one
                // GetGarmeRiaLocation produces, gets offset zero, so the instant survives a round
                // trip.
                timestamp = new DateTimeOffset( maLoc.Time.Value );
            }

            return new Xamarin.Essentials.Location
            {
                Accuracy = maLoc.AccuracyMeters,
                Latitude = maLoc.Latitude,
                Longitude = maLoc.Longitude,
                Timestamp = timestamp                
            };
        }

        public static bool IsSuccess( this LocationResponse response )
        {
            return response.Error == LocationError.Success;
        }

        /// <summary>
        /// Convert location response to an event location,
        /// If response is an error or no retrieved location, return null
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static LocationMessage ToLocationEvent( this LocationResponse response )
        {
            // The copy constructor keeps only latitude, longitude and accuracy, so the fix time
            // and altitude are dropped. A Success response needs a non-null Location, or the copy
            // throws.
            return response.Error == LocationError.Success ? 
                    new LocationMessage( DateTime.UtcNow, new Location( response.Location ), null ) : 
                    null;
        }

        public static LocationErrorMessage ToLocationErrorEvent(this LocationResponse response)
        {
            return response.Error != LocationError.Success ? new LocationErrorMessage( response.Error ) : null;
        }

        /// <summary>
        /// A successful response holding the message's location.
        /// </summary>
        public static LocationResponse ToLocationResponse(this LocationMessage message)
        {
            return new LocationResponse { Location = message.Location, Error = LocationError.Success };
        }
    }
}
