/*
 * Serializable per-level counts of tubes, balls and colours, passed to BallTubesLevel.InitLevel.
 */
using System;

namespace Games.cap8.cap8game3
{
    [Serializable]
    public class TubeLevelConfig
    {
        public int tubeCount;
        public int ballCount;
        public int colorCount;
    }
}
