using System.Collections.Generic;

namespace Rennonex.Downloader
{
    internal class MediaLinksComparer : EqualityComparer<MediaLink>
    {
        public override bool Equals(MediaLink x, MediaLink y)
        {
            // Equality is left entirely to MediaLink.Equals; x must not be null.
            return x.Equals(y);
        }

        public override int GetHashCode(MediaLink obj)
        {
            // A null link hashes to 0.
            if (obj == null) 
                return 0;
            return obj.GetHashCode();
        }
    }
}
