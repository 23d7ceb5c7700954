/*
 * Mutable value struct describing one tour file: id, remote and local URL, size and state. Its
 * four constructors each fill a different subset of these.
 */
namespace Domain.Entities
{
    public struct TourFile
    {
        public TourFile(int id, string url, int size, int state)
        {
            Id = id;
            Url = url;
            Size = size;
            State = state;
            LocalUrl = string.Empty;
        }

        public TourFile(int id, string url, string localUrl, int size, int state) : this()
        {
            Id = id;
            Url = url;
            LocalUrl = localUrl;
            Size = size;
            State = state;
        }

        public int Id { get; set; }

        /// <summary>
        /// Size and State start at 0, and LocalUrl is set to empty.
        /// </summary>
        public TourFile(int id, string url) : this()
        {
            Id = id;
            Url = url;
            Size = 0;
            State = 0;
            LocalUrl = string.Empty;
        }

        public string Url { get; set; }
        public string LocalUrl { get; set; }
        public int Size { get; set; }
        public int State { get; set; }

        /// <summary>
        /// Leaves Id at 0 and, unlike the other constructors, leaves LocalUrl null rather than
        /// empty, since this() zeroes every field first.
        /// </summary>
        public TourFile(string url) : this()
        {
            Url = url;
            Size = 0;
            State = 0;
        }
    }
}
