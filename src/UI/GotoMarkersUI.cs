/*
 * Draws on-screen markers that point from one transform toward another, keyed by string id. Add
 * creates or updates a marker image with a child label under the container, and Remove destroys
 * it. UpdatePositionAndValue, called per id, projects both ends through the chosen scene camera
 * and places the marker with SolveDrawPos. The marker is clamped to the screen edge when the
 * target is off-screen, and the label is refreshed, optionally with the distance. Update shows or
 * hides every child according to GotoMarkersControls.effectVisible, and Instance points to the
 * enabled component.
 */
using System.Collections.Generic;
using System.Linq;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

using Object = UnityEngine.Object;


/// <summary>
///   Controller for the goto makers UI.
/// </summary>
namespace SOLRETOR.UI
{
  public class GotoMarkersUI : MonoBehaviour
  {
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null while the component is disabled.
    /// </summary>
    public static GotoMarkersUI Instance { get; private set; }

    private class MarkerData
    {
      public Transform from, to;
      public RectTransform markerRT;
      public string text;
      public GotoMarker.Value value;
    }

    /// <summary>
    /// One entry per marker id. Add reuses an existing entry rather than creating a duplicate.
    /// </summary>
    Dictionary<string, MarkerData> markerDataDict = new Dictionary<string, MarkerData>();

    public GameObject container;

    public Sprite farMarker;
    public Sprite nearMarker;

    /// <summary>
    /// Selects the scene camera used to project marker ends to screen space.
    /// </summary>
    public SceneCamera cam = SceneCamera.Starmap;

    /// <summary>
    /// Insets from each screen edge that clamped markers stay inside.
    /// </summary>
    public RectOffset screenEdgeOffset;

    /// <summary>
    /// Space in pixels needed to the right of a marker before its label is drawn on the right side.
    /// </summary>
    public float markerTextSpace = 60.0f;

    /// <summary>
    /// None leaves drawMarker false, so markers are hidden.
    /// </summary>
    public enum Solver
    {
      None,
      SourceToDestination,
      ScreenToDestination
    }

    public Solver markerPosSolver = Solver.SourceToDestination;

    /// <summary>
    /// For a known id, it updates the endpoints and reuses the existing image and label. Otherwise
    /// it builds a new marker object with an image and a child text, sized to the far-marker
    /// texture. Either way, the sprite resets to farMarker and the color and text are applied.
    /// </summary>
    public void Add(string id, Transform from, Transform to, Color color, string text, GotoMarker.Value value)
    {
      Image img = null;
      Text textUI = null;
      if (markerDataDict.ContainsKey(id))
      {
        MarkerData mData = markerDataDict[id];
        mData.@from = from;
        mData.to = to;
        img = mData.markerRT.GetComponent<Image>();
        textUI = mData.markerRT.GetComponentInChildren<Text>();
      }
      else
      {
        GameObject instance = new GameObject(id, typeof(RectTransform));
        instance.transform.SetParent(container.transform, false);

        img = instance.AddComponent<Image>();
        img.raycastTarget = false;

        RectTransform rt = instance.GetComponent<RectTransform>();

        GameObject instance2 = new GameObject(id + " text", typeof(RectTransform));
        instance2.transform.SetParent(rt, false);

        textUI = instance2.AddComponent<Text>();
        textUI.raycastTarget = false;

        // Uses Unity's built-in Arial font, so no font asset has to be assigned.
        textUI.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        textUI.fontSize = 12;

        RectTransform rt2 = instance2.GetComponent<RectTransform>();
        rt2.position = new Vector2(64, -36);

        markerDataDict.Add(id, new MarkerData {from = from, to = to, markerRT = rt, text = text, value = value});


        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, farMarker.texture.height);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, farMarker.texture.width);
      }

      img.sprite = farMarker;


      img.color = color;

      textUI.text = text;
      textUI.color = color;
    }

    /// <summary>
    ///   Remove a marker with specified id. If that id didn't exist do nothing.
    ///   If id didn't exist there would be nothing to remove anyway, so exit silently.
    /// </summary>
    public void Remove(string id)
    {
      if (markerDataDict.ContainsKey(id))
      {
        GameObject markerGo = markerDataDict[id].markerRT.gameObject;
        // Destroy is deferred and only works in play mode, so DestroyImmediate is used in the
        // editor.
        if (Application.isPlaying)
        {
          Object.Destroy(markerGo);
        }
        else
        {
          DestroyImmediate(markerGo);
        }
        markerDataDict.Remove(id);
      }
    }

    /// <summary>
    /// Does nothing without a scene camera. It logs an error for an unknown id and leaves the
    /// marker untouched if either endpoint is null.
    /// </summary>
    public void UpdatePositionAndValue(string id)
    {
      var cc = PerFrameCache.FindSceneCamera(cam);
      if (cc != null && cc.targetCamera != null)
      {
        if (!markerDataDict.ContainsKey(id))
        {
          Debug.LogError("Missing marker id " + id);
          return;
        }

        MarkerData m = markerDataDict[id];

        if (m.@from == null || m.to == null)
        {
          return;
        }

        Vector2 fromScreenPos = cc.targetCamera.WorldToScreenPoint(m.@from.position);
        Vector2 toScreenPos = cc.targetCamera.WorldToScreenPoint(m.to.position);

        bool drawMarker = false;
        bool isOutsideBounds = false;

        Vector2 newMarkerPos = Vector2.zero;

        switch (markerPosSolver)
        {
          case Solver.SourceToDestination:
            newMarkerPos = SolveDrawPos(out isOutsideBounds, fromScreenPos, toScreenPos, screenEdgeOffset);
            drawMarker = true;
            break;

          case Solver.ScreenToDestination:
            // Starts from the screen center instead of the source, so the marker points from the
            // view toward the target.
            newMarkerPos = SolveDrawPos(out isOutsideBounds,
                new Vector2(Screen.width, Screen.height) / 2.0f, toScreenPos, screenEdgeOffset);
            drawMarker = true;
            break;
        }

        // localPosition is taken relative to the screen center, so half the screen is subtracted,
        // then added back for the label test below.
        newMarkerPos.x -= Screen.width * 0.5f;
        newMarkerPos.y -= Screen.height * 0.5f;

        m.markerRT.localPosition = newMarkerPos;

        newMarkerPos.x += Screen.width * 0.5f;
        newMarkerPos.y += Screen.height * 0.5f;

        m.markerRT.gameObject.SetActive(drawMarker);
        if (drawMarker)
        {
          m.markerRT.gameObject.SetActive(drawMarker);

          Image img = m.markerRT.GetComponent<Image>();
          // The far sprite marks a target clamped at the screen edge; the near sprite marks a
          // target on screen.
          if (isOutsideBounds && img.sprite != farMarker)
            img.sprite = farMarker;
          if (!isOutsideBounds && img.sprite != nearMarker)
            img.sprite = nearMarker;

          Text text = m.markerRT.GetComponentInChildren<Text>();

          switch (m.value)
          {
            case GotoMarker.Value.None:
              text.text = m.text;
              break;

            case GotoMarker.Value.Distance:
              {
                // Both screen points are converted back to world space and measured there, then
                // rounded up for the label.
                float distance = Vector2.Distance(cc.targetCamera.ScreenToWorldPoint(fromScreenPos),
                    cc.targetCamera.ScreenToWorldPoint(toScreenPos));
                text.text = m.text + "\n" + Mathf.CeilToInt(distance);
              }
              break;
          }

          // Example: with a screen 1920 wide and the marker at x 1900, only 20 pixels remain,
          // which is under 60, so the label goes to the left at -32.
          bool flipSide = Screen.width - newMarkerPos.x > markerTextSpace;

          Vector3 lpos = text.transform.localPosition;
          lpos.x = flipSide ? 66 : -32;
          lpos.y = -36;
          lpos.z = 0;
          text.transform.localPosition = lpos;
        }
      }
    }

    /// <summary>
    /// Finds the parameter t along from→to where the line crosses each inset edge. When from lies
    /// inside the inset rectangle, the smallest positive t is used. The result is clamped to 0..1,
    /// and a t below 1 means the target lies past an edge. Example: from (100,100), to (3000,100),
    /// right edge 1900 gives t = 1800/2900 ≈ 0.62, so the marker sits at (1900,100) and
    /// isOutsideBounds is true. When from is outside, the marker is placed at the target itself.
    /// </summary>
    public static Vector2 SolveDrawPos(out bool isOutsideBounds, Vector2 fromScreenPos, Vector2 toScreenPos,
        RectOffset screenOffset)
    {
      float left = screenOffset.left;
      float right = Screen.width - screenOffset.right;
      float bottom = screenOffset.bottom;
      float top = Screen.height - screenOffset.top;

      float left_dn = (left - fromScreenPos.x) / (toScreenPos.x - fromScreenPos.x);
      float right_dn = (right - fromScreenPos.x) / (toScreenPos.x - fromScreenPos.x);
      float bottom_dn = (bottom - fromScreenPos.y) / (toScreenPos.y - fromScreenPos.y);
      float top_dn = (top - fromScreenPos.y) / (toScreenPos.y - fromScreenPos.y);

      float dn;

      if ((fromScreenPos.x > left && fromScreenPos.x < right && fromScreenPos.y > bottom && fromScreenPos.y < top))
      {
        //Display standard sized voy marker because origin (we) is inside the screen
        dn = 1000000000f;
        if (left_dn > 0 && left_dn < dn)
          dn = left_dn;
        if (right_dn > 0 && right_dn < dn)
          dn = right_dn;
        if (bottom_dn > 0 && bottom_dn < dn)
          dn = bottom_dn;
        if (top_dn > 0 && top_dn < dn)
          dn = top_dn;
      }
      else
      {
        //Display smaller voy marker
        dn = 1000000000f;
      }

      isOutsideBounds = dn < 1;
      return fromScreenPos + (toScreenPos - fromScreenPos) * Mathf.Clamp01(dn);
    }

    /// <summary>
    /// Runs every frame, so visibility follows GotoMarkersControls.effectVisible without any
    /// callback.
    /// </summary>
    public void Update()
    {
      for (int i = 0; i < transform.childCount; i++)
      {
        transform.GetChild(i).gameObject.SetActive(GotoMarkersControls.effectVisible);
      }
    }

    void OnEnable()
    {
      Instance = this;
    }

    void OnDisable()
    {
      Instance = null;
    }
  }
}
