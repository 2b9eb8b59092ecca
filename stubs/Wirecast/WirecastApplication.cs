// Stand-in for Wirecast, a host program that is not here: the application object that
// CreateObject("Wirecast.Application") gives, with the late-bound members that part 003 calls,
// and controls for a person or a test (add and remove a shot, put a shot live or into preview,
// quit). Wirecast runs once per machine, so every object made attaches to the one running
// instance, and starts one when none runs; after Quit every call on that instance throws.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace WirecastStub
{
    [ComVisible(true)]
    [ProgId("Wirecast.Application")]
    public class WirecastApplication
    {
        static Document running;
        readonly Document document;

        public WirecastApplication()
        {
            lock (typeof(WirecastApplication))
            {
                if (running == null || running.HasQuit)
                    running = new Document();
                document = running;
            }
        }

        public Document DocumentByIndex(int index)
        {
            document.Check();
            return index == 1 ? document : null;
        }

        /// <summary>Adds a shot to a layer (1 to 5) and gives its shot ID.</summary>
        public int AddShot(int layer, string name)
        {
            return document.LayerByIndex(layer).Add(name);
        }

        public void RemoveShot(int layer, int shotId)
        {
            document.LayerByIndex(layer).Remove(shotId);
        }

        public void SetLive(int layer, int shotId)
        {
            document.LayerByIndex(layer).LiveShotID = shotId;
        }

        public void SetPreview(int layer, int shotId)
        {
            document.LayerByIndex(layer).PreviewShotID = shotId;
        }

        public void Quit()
        {
            document.HasQuit = true;
        }
    }

    public class Document
    {
        readonly Layer[] layers;
        internal bool HasQuit;
        internal int LastShotID;

        internal Document()
        {
            layers = Enumerable.Range(1, 5).Select(i => new Layer(this)).ToArray();
        }

        internal void Check()
        {
            if (HasQuit)
                throw new COMException("Wirecast is not running");
        }

        public Layer LayerByIndex(int index)
        {
            Check();
            return layers[index - 1];
        }

        /// <summary>The shot with that ID on any layer, or null when none has it.</summary>
        public Shot ShotByShotID(int id)
        {
            Check();
            return layers.SelectMany(layer => layer.Shots).FirstOrDefault(shot => shot.ID == id);
        }
    }

    public class Layer
    {
        readonly Document document;
        internal readonly List<Shot> Shots = new List<Shot>();
        internal int LiveShotID;
        internal int PreviewShotID;

        internal Layer(Document document)
        {
            this.document = document;
        }

        public int ShotCount()
        {
            document.Check();
            return Shots.Count;
        }

        /// <summary>1-based.</summary>
        public int ShotIDByIndex(int index)
        {
            document.Check();
            return Shots[index - 1].ID;
        }

        internal int Add(string name)
        {
            var shot = new Shot(this, ++document.LastShotID, name);
            Shots.Add(shot);
            return shot.ID;
        }

        internal void Remove(int shotId)
        {
            Shots.RemoveAll(shot => shot.ID == shotId);
            if (LiveShotID == shotId) LiveShotID = 0;
            if (PreviewShotID == shotId) PreviewShotID = 0;
        }

        internal void Check()
        {
            document.Check();
        }
    }

    public class Shot
    {
        readonly Layer layer;
        internal readonly int ID;
        readonly string name;

        internal Shot(Layer layer, int id, string name)
        {
            this.layer = layer;
            ID = id;
            this.name = name;
        }

        public string Name
        {
            get
            {
                layer.Check();
                return name;
            }
        }

        public bool Live()
        {
            layer.Check();
            return layer.LiveShotID == ID;
        }

        public bool Preview()
        {
            layer.Check();
            return layer.PreviewShotID == ID;
        }
    }
}
