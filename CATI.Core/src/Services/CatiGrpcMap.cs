/*
 * Maps a transfer key to a new gRPC transfer object, creating a fresh instance on each call. Any
 * other key is passed to Log.ThowAndLog.
 */
using GarmeRia.Core;
using GarmeRia.DataTransfer.Models;
using GarmeRia.Network.gRPC.Model;
using GarmeRia.Package.Survey.Network;

namespace CATI.Core.Services
{
    public class CatiGrpcMap : IGrpcMap
    {
        public IGrpcTransfer GetGrpcTransfer(string key)
        {
            switch (key)
            {
                case "couch":
                    return new RequestCouchdbStore();
                case "callRecording":
                    return new RequestUploadRecordingGrpc();

            }
            Log.ThowAndLog($"No IGrpcTransfer implementation for the requested key {key}");
            // Reached only if Log.ThowAndLog returns without throwing.
            return null;
        }
    }
}
