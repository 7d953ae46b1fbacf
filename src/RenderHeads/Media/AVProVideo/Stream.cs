/*
 * Declares an abstract stream description with pixel size, bandwidth and URL, plus methods that
 * return chunk lists and nested stream lists, all of which subclasses must supply.
 */
using System.Collections.Generic;

namespace RenderHeads.Media.AVProVideo
{
    public abstract class Stream
    {
        /// <summary>
        /// Each chunk holds only a name string.
        /// </summary>
        public struct Chunk
        {
            public string name;
        }

        public abstract int Width { get; }

        public abstract int Height { get; }

        public abstract int Bandwidth { get; }

        public abstract string URL { get; }

        public abstract List<Chunk> GetAllChunks();

        public abstract List<Chunk> GetChunks();

        public abstract List<Stream> GetAllStreams();

        public abstract List<Stream> GetStreams();
    }
}
