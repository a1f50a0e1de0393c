#pragma warning disable 1591

namespace GarmeRia.AudioRecording.Android {
    
    
    /// <summary>
    ///  resource wrapper class
    /// </summary>
    public partial class Resource {
        
        public partial class Style {
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
