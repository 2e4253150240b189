// Stand-in for the TrackBuildR track builder: reads a layout of points joined in order, works out its
// lengths and world positions, and gives each segment one axis-aligned road BoxCollider.
// Layout: <track width="8"><point x="0" y="0" z="0"/><point x="0" y="0" z="200"/></track>
using System;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public class TrackBuildR : MonoBehaviour
{
    public TrackBuildRTrack track = new TrackBuildRTrack();

    public void FromXML(string name, string xml)
    {
        var layout = XElement.Parse(xml);
        track = new TrackBuildRTrack
        {
            width = (float)layout.Attribute("width"),
            points = layout.Elements("point").Select(p => new TrackBuildRPoint { position = new Vector3((float)p.Attribute("x"), (float)p.Attribute("y"), (float)p.Attribute("z")) }).ToArray()
        };
    }

    // The road's top is at the points; each box is width wide, 0.5 thick, and reaches width/2 past its ends.
    public void ForceFullRecalculation()
    {
        var points = track.points;
        track.trackLength = 0f;
        for (int i = 0; i < points.Length; i++)
        {
            points[i].worldPosition = transform.position + points[i].position;
            if (i == 0) continue;
            Vector3 a = points[i - 1].position, b = points[i].position;
            track.trackLength += Vector3.Distance(a, b);
            var road = gameObject.AddComponent<BoxCollider>();
            road.size = new Vector3(Math.Abs(b.x - a.x) + track.width, 0.5f, Math.Abs(b.z - a.z) + track.width);
            road.center = (a + b) / 2f + Vector3.down * 0.25f;
        }
    }

    public void Clear()
    {
        track = new TrackBuildRTrack();
    }
}

public class TrackBuildRTrack
{
    public TrackBuildRPoint[] points = new TrackBuildRPoint[0];
    public float width, trackLength, trackColliderWallHeight;
    public bool includeColliderRoof;

    // The segment at fraction t of the length and the part of it covered there; -1 when there is none.
    int Segment(float t, out float part)
    {
        float along = t * trackLength;
        part = 0f;
        for (int i = 0; i + 1 < points.Length; i++)
        {
            float length = Vector3.Distance(points[i].position, points[i + 1].position);
            if (along <= length || i + 2 == points.Length)
            {
                part = length > 0f ? along / length : 0f;
                return i;
            }
            along -= length;
        }
        return -1;
    }

    public Vector3 GetTrackPosition(float t)
    {
        int i = Segment(t, out float part);
        return i < 0 ? Vector3.zero : points[i].position + (points[i + 1].position - points[i].position) * part;
    }

    public Vector3 GetTrackDirection(float t)
    {
        int i = Segment(t, out _);
        return i < 0 ? Vector3.zero : (points[i + 1].position - points[i].position).normalized;
    }

    public float GetNearestPoint(Vector3 world)
    {
        float best = float.MaxValue, nearest = 0f, start = 0f;
        for (int i = 0; i + 1 < points.Length; i++)
        {
            Vector3 a = points[i].worldPosition, ab = points[i + 1].worldPosition - a, ap = world - a;
            float length = ab.magnitude;
            float part = length > 0f ? Math.Clamp((ap.x * ab.x + ap.y * ab.y + ap.z * ab.z) / (length * length), 0f, 1f) : 0f;
            float distance = Vector3.Distance(a + ab * part, world);
            if (distance < best)
            {
                best = distance;
                nearest = (start + part * length) / trackLength;
            }
            start += length;
        }
        return nearest;
    }
}

public class TrackBuildRPoint
{
    public Vector3 position, worldPosition;
    public float boundaryHeight = 1f;
}
