/*
 * Checks that ImagePipe hands out images first in, first out, and each exactly once, while one
 * thread adds and another takes. 5000 images are queued before the producer thread adds the
 * remaining 25000, so the consumer starts on a long queue.
 */
using System.Diagnostics;
using System.Threading;
using CanonHDRCaptureShared;
using Xunit;

namespace CanonHDRCaptureTests
{
    public class ImagePipeTests
    {
        /// <summary>
        /// The camera's thread adds while a sequence's thread takes the images from the front of a
        /// long queue.
        /// </summary>
        [Fact]
        public void ImagesAddedWhileAnotherThreadTakesThemComeOutOnceInOrder()
        {
            const int count = 30000;
            const int queued = 5000;
            ImagePipe pipe = new ImagePipe();
            for (uint i = 0; i < queued; i++)
                pipe.AddImage(new ImageData { Info = new ImageInfo { SequenceID = i } });
            Thread camera = new Thread(() =>
            {
                for (uint i = queued; i < count; i++)
                    pipe.AddImage(new ImageData { Info = new ImageInfo { SequenceID = i } });
            });
            camera.Start();
            Stopwatch watch = Stopwatch.StartNew();
            uint next = 0;
            // GetLastImage(true) returns null while the queue is briefly empty, so the loop polls.
            // The 20-second limit stops a lost image from hanging the test; the count assertion
            // after Join then fails.
            while (next < count && watch.ElapsedMilliseconds < 20000)
            {
                ImageData image = pipe.GetLastImage(true);
                if (image != null)
                    Assert.Equal(next++, image.Info.SequenceID);
            }
            camera.Join();
            Assert.Equal((uint)count, next);
            Assert.Null(pipe.GetLastImage(true));
        }
    }
}
