using App.Gateways.Server.Entities;
using Core.Utils;

namespace App.Gateways.Server {
    /// <summary>
    /// { code : int32, message : string }
    /// </summary>
    public struct VelvovexError {
        public int    Code;
        public string Message;

        /// <summary>
        /// Flat key=value form for logs and messages, e.g. code=3;message=bad.
        /// </summary>
        public override string ToString() {
            return $"code={Code};message={Message}";
        }
    }

    /// <summary>
    /// { token : string, id : int32, email : string, name : string, timezone : string }
    /// </summary>
    public struct UsersDotAuthorizeResponse {
        public string       Token    { get; set; }
        public int          Id       { get; set; }
        public string       Email    { get; set; }
        public string       Name     { get; set; }
        public VelvovexError[] errors;

        /// <summary>
        /// True only when the server sent a non-empty errors array. A missing array counts as no
        /// errors.
        /// </summary>
        public bool HasErrors {
            get { return errors != null && errors.Length > 0; }
        }

        public string Timezone { get; set; }
    }
}

// ReSharper disable All
