/*
 * Reads shots and their live and preview state from a running Wirecast through a COM object
 * created by its ProgID and called late-bound through dynamic. LoadLayerShots and GetShotNum walk
 * the same first document and layers 1 to LayerCounts, so with no change in Wirecast between calls
 * GetShotNum equals the count of LoadLayerShots' list. IsShotIDLive and IsShotIDInPreview look up
 * one shot by an ID that list gives.
 */
using System;
using System.Collections.Generic;
using Lanvalor.TL1_WirecastApi;
using Microsoft.VisualBasic;

namespace Lanvalor.TL1_WirecastCtrlWin.Models
{
    /// <summary>
    /// Reaches Wirecast late-bound. Construction never throws: when Wirecast cannot be reached,
    /// every call throws instead.
    /// </summary>
    public class WirecastListenerApiModel
    {
        /// <summary>
        /// Layers are walked 1-based, from 1 to this count inclusive.
        /// </summary>
        static int LayerCounts = 5;

        readonly dynamic Wirecast;

        public WirecastListenerApiModel()
        {
            try
            {
                Wirecast = Interaction.CreateObject("Wirecast.Application");
            }
            catch (Exception)
            {
                // A member call on this null dynamic throws RuntimeBinderException.
                Wirecast = null;
            }
        }

        /// <summary>
        /// Every shot of layers 1 to 5 of the first document, in layer order.
        /// </summary>
        public List<ShotItem> LoadLayerShots()
        {
            var shots = new List<ShotItem>();
            var document = Wirecast.DocumentByIndex(1);
            for (int layerIndex = 1; layerIndex <= LayerCounts; layerIndex++)
            {
                var layer = document.LayerByIndex(layerIndex);
                int count = layer.ShotCount();
                for (int i = 1; i <= count; i++)
                {
                    int id = layer.ShotIDByIndex(i);
                    // Each ShotItem leaves Selected false; a shot's name is read one call at a
                    // time.
                    shots.Add(new ShotItem { id = id, Name = document.ShotByShotID(id).Name });
                }
            }
            return shots;
        }

        public int GetShotNum()
        {
            var document = Wirecast.DocumentByIndex(1);
            int count = 0;
            for (int layerIndex = 1; layerIndex <= LayerCounts; layerIndex++)
            {
                count += (int)document.LayerByIndex(layerIndex).ShotCount();
            }
            return count;
        }

        public bool IsShotIDLive(int id)
        {
            return Wirecast.DocumentByIndex(1).ShotByShotID(id).Live();
        }

        public bool IsShotIDInPreview(int id)
        {
            return Wirecast.DocumentByIndex(1).ShotByShotID(id).Preview();
        }
    }
}
