/*
 * Loading step whose LoadAsync waits 500 milliseconds and then always returns true.
 */
using System;
using System.Threading.Tasks;

namespace CATI.Core.Services.LoadSteps
{
    public class VerifyAppAndDevice : LoadStep
    {

        public VerifyAppAndDevice(CatiApp app) : base(app) { }
        
        public override async Task<bool> LoadAsync()
        {
            await Task.Delay(500);
            return true;
        }
    }
}
