// Stand-in of java.util.Random for the phone stand-in.
namespace Java.Util
{
    public class Random : Java.Lang.Object
    {
        private readonly System.Random random = new System.Random();

        public int NextInt(int bound)
        {
            // Throws System.ArgumentException here, where Java's Random throws
            // IllegalArgumentException.
            if (bound <= 0)
                throw new System.ArgumentException("bound must be positive");
            return random.Next(bound);
        }
    }
}
