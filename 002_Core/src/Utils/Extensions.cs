/*
 * Small Unity helpers: attaching transforms, toggling camera culling layers, turning a quaternion
 * into a rotation matrix, and piping a value through a function. Mp3Loader builds streamed
 * AudioClips whose samples NLayer decodes on demand. ToUnitySpaceConverter remaps positions and
 * rotations from the data's axis layout into Unity's by exchanging y and z.
 */
using System.Collections.Generic;
using System.IO;
using NLayer;
using UnityEngine;

namespace Core.Utils {
    public static class CoreExtensions {
        /// <summary>
        /// Reparents the child and zeroes its local pose, so it sits exactly at the parent's origin
        /// with the parent's orientation.
        /// </summary>
        public static void Attach(this Transform child, Transform parent) {
            child.parent = parent;
            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Pure rotation matrix, with zero translation and unit scale.
        /// </summary>
        public static Matrix4x4 QuaternionToMatrix(this Quaternion q) {
            return Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        }

        /// <summary>
        /// Clears the mask's bits from the culling mask: with mask 0b0100 and culling mask 0b1111
        /// the result is 0b1011. LayerCullingShow sets the same bits back with OR.
        /// </summary>
        public static void LayerCullingHide(this Camera camera, LayerMask mask) {
            camera.cullingMask &= ~mask.value;
        }

        public static void LayerCullingShow(this Camera camera, LayerMask mask) {
            camera.cullingMask |= mask.value;
        }

        /// <summary>
        /// Applies f to x, so a value can flow through a chain of calls from left to right.
        /// </summary>
        public static TR Pipe<T, TR>(this T x, System.Func<T, TR> f) {
            return f(x);
        }
    }

    public static class Mp3Loader {
        /// <summary>
        /// The first seven characters of filePath are dropped before the file is opened. The full
        /// path still names the clip when no name is given.
        /// </summary>
        public static AudioClip Load(string filePath, string audioClipName = null) {
            string filename = filePath.Substring(7);
            var mpegFile = new MpegFile(filename);

            return AudioClip.Create(
                audioClipName ?? filePath,
                (int) (mpegFile.Length / 4 / mpegFile.Channels),
                mpegFile.Channels,
                mpegFile.SampleRate,
                true,
                data => {
                    // Called by Unity for each chunk it streams, filling the buffer from the
                    // decoder's current position.
                    mpegFile.ReadSamples(data, 0, data.Length);
                },
                position => {
                    // Any seek reopens the file and decoding restarts from the beginning, whatever
                    // position is asked for; the old decoder closes its file.
                    mpegFile.Dispose();
                    mpegFile = new MpegFile(filename);
                }
            );
        }

        /// <summary>
        /// Works like the path overload but reads from memory, and the clip name is required here.
        /// </summary>
        public static AudioClip Load(byte[] bytes, string audioClipName) {
            var mpegFile = new MpegFile(new MemoryStream(bytes));

            return AudioClip.Create(
                audioClipName,
                (int) (mpegFile.Length / 4 / mpegFile.Channels),
                mpegFile.Channels,
                mpegFile.SampleRate,
                true,
                data => {
                    mpegFile.ReadSamples(data, 0, data.Length);
                },
                position => {
                    mpegFile.Dispose();
                    // A seek wraps the same byte array in a new stream, and decoding restarts from
                    // its beginning.
                    mpegFile = new MpegFile(new MemoryStream(bytes));
                }
            );
        }
    }

    public static class ToUnitySpaceConverter {
        public static Vector3 Vector3(float x, 
                                     float y, 
                                     float z) {
            // Swaps y and z, so input (1, 2, 3) becomes Unity (1, 3, 2).
            return new Vector3(x, z, y);
        }

        public static Quaternion SkyboxRotation(float x, 
                                            float y, 
                                            float z, 
                                            float w) {
            // A half turn about y is composed with the remapped rotation (x, -z, y, w).
            var childQuat = Quaternion.Euler(0, 180, 0);
            var parentQuat = new Quaternion(x, -z, y, w);
            return childQuat * parentQuat;
        }
        public static Quaternion StartRotation(float x, 
                                            float y, 
                                            float z, 
                                            float w) {
            // Remaps the input to (-x, z, y, w), with no half turn.
            return new Quaternion(-x, z, y, w);
        }


        public static Quaternion SkyboxRotation(Quaternion q) {
            return SkyboxRotation(q.x, q.y, q.z, q.w);
        }
        /// <summary>
        /// Reads x, y, z and w from indices 0 to 3; a list with fewer than four entries throws.
        /// </summary>
        public static Quaternion SkyboxRotation(List<double> value) {
            return SkyboxRotation(
                (float)value[0],
                (float)value[1],
                (float)value[2],
                (float)value[3]
            );
        }
        /// <summary>
        /// Same input layout as SkyboxRotation, with the axis remap but no extra turn.
        /// </summary>
        public static Quaternion StartRotation(List<double> value) {
            return StartRotation(
                (float)value[0],
                (float)value[1],
                (float)value[2],
                (float)value[3]
            );
        }
    }
}
