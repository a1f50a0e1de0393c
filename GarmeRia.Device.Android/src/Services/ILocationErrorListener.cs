/*
 * Defines a callback that receives location errors as LocationErrorMessage values.
 */
using GarmeRia.Device.Models;

namespace GarmeRia.Device.Android.Services
{
    public interface ILocationErrorListener
    {
        void OnLocationError(LocationErrorMessage error);
    }
}
