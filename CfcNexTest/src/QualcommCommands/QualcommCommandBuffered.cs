/*
 * Turns response caching on and returns the bytes gathered so far as a new list of lists. It
 * copies every cached response and then any incomplete one, so changing the returned lists leaves
 * the command's own buffers alone.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace QualcommCommands
{
    public class QualcommCommandBuffered : QualcommRawCommand
    {
        public QualcommCommandBuffered()
        {
            CacheResponsesEnabled = true;
        }

        public List<List<byte>> BufferedResponses
        {
            get
            {
                List<List<byte>> res = new List<List<byte>>();
                if (CachedResponses != null)
                {
                    foreach (var c in CachedResponses)
                    {
                        List<byte> cached = new List<byte>(c);
                        res.Add(cached);
                    }
                }
                // When an incomplete response is present, it always comes last, after all cached
                // ones. With neither present, the result is an empty list, never null.
                if (IncompleteResponse != null)
                {
                    List<byte> incomplete = new List<byte>(IncompleteResponse);
                    res.Add(incomplete);
                }
                return res;
            }           
        }
    }

    internal class DummyQualcommCommands
    {
    }
}
