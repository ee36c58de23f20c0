/*
 * Round-trips save data through the serializer factory in memory, with no game running. Write
 * wraps an object in a save transaction and returns the bytes that the format's serializer puts
 * into a memory stream. Read feeds those bytes back through a load transaction into an object the
 * caller supplies, then returns that object.
 */
using System;
using System.IO;
using Reptile;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    public class SaveDataTests
    {
        private static byte[] Write<T>(T data, DataSerializerFactory.FormatType format) where T : class
        {
            MemoryStream stream = new MemoryStream();
            DataSerializerFactory.CreateFormatSerializer(format).Write(stream, new SaveTransaction<T>(data, "file", "dir", true, format));
            return stream.ToArray();
        }

        private static T Read<T>(byte[] bytes, T into, DataSerializerFactory.FormatType format) where T : class
        {
            DataSerializerFactory.CreateFormatSerializer(format).Read(new MemoryStream(bytes), new LoadTransaction<T>(into, "file", "dir", true, format));
            // The result is the instance passed in, filled by the serializer, so callers hand in
            // an empty object of the right type.
            return into;
        }

        [Fact]
        public void StageProgressRoundTripsThroughTheCompressedSerializer()
        {
            StageProgress progress = new StageProgress(Stage.square);
            progress.AddRep(120);
            progress.SetHighestCombo(4500f);
            progress.respawnPos = new Vector3(1f, 2f, 3f);
            // A graffiti spot is added so the round trip also covers nested progressable data,
            // which is read back by its key "spot1".
            GraffitiSpotProgress spot = (GraffitiSpotProgress)progress.CreateProgressableData("spot1", ProgressableType.GRAFFITI_SPOT_PROGRESS);
            spot.topGraffitiArt = "tag";

            byte[] bytes = Write(progress, DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA);
            // The first byte holds the format's own value, which is what lets the reader reject
            // data written in another format.
            Assert.Equal((byte)DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA, bytes[0]);
            StageProgress back = Read(bytes, new StageProgress(), DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA);

            Assert.Equal(Stage.square, back.stageID);
            Assert.Equal(120, back.reputation);
            Assert.Equal(4500f, back.highestCombo);
            Assert.Equal(new Vector3(1f, 2f, 3f), back.respawnPos);
            Assert.Equal("tag", ((GraffitiSpotProgress)back.GetProgressableData("spot1")).topGraffitiArt);
        }

        [Fact]
        public void CompressedSerializerRejectsAnotherFormatAndTruncatedData()
        {
            byte[] raw = Write(new StageProgress(Stage.hideout), DataSerializerFactory.FormatType.RAW_DATA);
            Assert.Throws<IncorrectFormatException>(() => Read(raw, new StageProgress(), DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA));
            // An empty array has no format byte at all and fails with the same format error.
            Assert.Throws<IncorrectFormatException>(() => Read(new byte[0], new StageProgress(), DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA));

            byte[] compressed = Write(new StageProgress(Stage.hideout), DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA);
            // Keeping only the first half leaves a correct format byte but an incomplete body, so
            // any exception is accepted, not only the format error.
            byte[] truncated = new byte[compressed.Length / 2];
            Array.Copy(compressed, truncated, truncated.Length);
            Assert.ThrowsAny<Exception>(() => Read(truncated, new StageProgress(), DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA));
            // NONE has no serializer, so the factory returns null instead of throwing.
            Assert.Null(DataSerializerFactory.CreateFormatSerializer(DataSerializerFactory.FormatType.NONE));
        }
    }
}
