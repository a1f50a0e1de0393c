/*
 * Plain holder of login and account inputs: credentials, user type, a confirmation code, a new
 * password entered twice, a location and resume file details; it does no validation itself.
 */
using GarmeRia.Device.Models;

namespace CATI.Core.Models
{
    public class LoginData
    {
        public string Email { get; set; }
        public string UserPassword { get; set; }
        public UserType UserType { get; set; }
        public string UserConfirmationCode { get; set; }
        public string UserNewPassword { get; set; }
        public string UserNewPasswordReenter { get; set; }
        public Location Location { get; set; }
        public string ResumeName { get; set; }
        public string ResumePath { get; set; }
        public string ResumeContentType { get; set; }
    }
}
