using Unity.Entities;
using ProjectM;
using ProjectM.Shared;
using ProjectM.UI;

namespace HorseAppraiser
{
    /// <summary>
    /// Finds the horse the client's mount menu targets and reads values from its Mountable blob.
    /// </summary>
    internal static class HorseLookup
    {
        // Stable default; replaced by the real value whenever a horse is found.
        private static float _spawnPercentage = 0.95f;

        /// <summary>
        /// The horse currently targeted by the client's MountSubMenuMapper, or Entity.Null.
        /// </summary>
        public static Entity GetMenuHorse(out World clientWorld)
        {
            clientWorld = HorseAppraiserPlugin.GetClientWorld();
            if (clientWorld == null) return Entity.Null;

            MountSubMenuMapper mapper = null;
            // Any exception or a missing system is treated as no horse.
            try { mapper = clientWorld.GetExistingSystemManaged<MountSubMenuMapper>(); } catch { }

            return mapper != null ? mapper._Target : Entity.Null;
        }

        /// <summary>
        /// The spawn percentage (0..1), read from the menu horse's Mountable blob. Cached across calls.
        /// </summary>
        public static float GetSpawnPercentage()
        {
            try
            {
                Entity menuHorse = GetMenuHorse(out World clientWorld);
                if (menuHorse != Entity.Null && TryGetBlob(clientWorld.EntityManager, menuHorse, out var blob))
                {
                    float percentage = blob[9];
                    // Values outside (0, 1] are ignored and the previous cached value is kept,
                    // which is 0.95 until a valid read.
                    if (percentage > 0f && percentage <= 1f) _spawnPercentage = percentage;
                }
            }
            catch { }

            return _spawnPercentage;
        }

        /// <summary>
        /// Copies the first 11 floats of Mountable.Blob.
        /// </summary>
        public static unsafe bool TryGetBlob(EntityManager em, Entity horse, out float[] blob)
        {
            blob = null;
            // Existence and the component are checked before the blob pointer is touched. A null
            // pointer also returns false.
            if (!em.Exists(horse) || !em.HasComponent<Mountable>(horse)) return false;
            byte* data = em.GetComponentData<Mountable>(horse).Blob.m_data.m_Ptr;
            if (data == null) return false;

            var floats = (float*)data;
            blob = new float[11];
            // The floats are copied into a managed array, so callers never hold the native
            // pointer.
            for (int j = 0; j < blob.Length; j++) blob[j] = floats[j];
            return true;
        }
    }
}
