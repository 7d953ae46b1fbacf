/*
 * Runs an animated k-means clustering over random 2D points in a Unity scene. Start spawns
 * initTotalNumber point sprites at random positions, then doStep calls DealCenters, which on its
 * first call spawns K colored center markers with kinds 1..K at random positions. Each step
 * assigns every point to its nearest center and recolors it. LeanTween then waits one second, runs
 * ResetCenters to move each center to the mean of its points, and starts the next step, until the
 * iteration count is used up. Because kinds start at 1, a point's default kind 0 matches no center
 * until its first assignment.
 */
using System.Collections;
using UnityEngine;

public class kMeansPoint : MonoBehaviour
{
    public int current_kind = 0;
    public Color color = new Color(1.0f, 1.0f, 1.0f);

    public void setKind(int index, Color color)
    {
        this.current_kind = index;
        this.gameObject.GetComponent<SpriteRenderer>().color = color;
    }
}

public class kMeansCenter : MonoBehaviour
{
    public int kind = 0;
    public Color color = new Color(1.0f, 1.0f, 1.0f);
}

public class KMeans : MonoBehaviour
{
    public GameObject VisualCirclePointPrefab;
    public GameObject AcrossSignPrefab;

    public int initTotalNumber = 0;
    /// <summary>
    /// K must be at most six, the number of entries in colors, because colors[i] throws for any
    /// index from 6 up.
    /// </summary>
    public int K = 1;
    
    /// <summary>
    /// Counts the steps scheduled after the first. With 3, DealCenters runs four times and
    /// ResetCenters runs three times.
    /// </summary>
    public int iteration_times;

    private bool isInitK = false;

    private int current_iteration_time = 0;

    private ArrayList colors = new ArrayList
    {
        new Color(1.0f, 0.0f, 0.0f),
        new Color(0.0f, 1.0f, 0.0f),
        new Color(0.0f, 0.0f, 1.0f),
        new Color(1.0f, 1.0f, 0.0f),
        new Color(1.0f, 0.0f, 1.0f),
        new Color(0.0f, 1.0f, 1.0f),
    };

    private ArrayList kMeansPoints = new ArrayList();
    private ArrayList kMeansCenters = new ArrayList();

    private void GenerateInitPoints(int total_number)
    {
        for (int i = 0; i < total_number; ++i)
        {
            GameObject o = Instantiate(VisualCirclePointPrefab);
            o.AddComponent<kMeansPoint>();
            kMeansPoints.Add(o);
        }

        this.Randomization(kMeansPoints);
    }

    private float Random0_1()
    {
        return UnityEngine.Random.Range(0f, 1f);
    }

    private void Randomization(ArrayList list)
    {
        // Positions are drawn over a 1040 by 1080 area and divided by 100, so x falls in [-5.2,
        // 5.2] and y in [-5.4, 5.4] world units.
        float screenwidth = 1040;
        float screenheight = 1080;

        float xmin = -(screenwidth / 2);
        float xmax = screenwidth / 2;

        float ymin = -(screenheight / 2);
        float ymax = screenheight / 2;
        foreach (GameObject o in list)
        {
            float x = ((xmin + Random0_1() * (xmax - xmin)) / 100);
            float y = ((ymin + Random0_1() * (ymax - ymin)) / 100);
            o.transform.position = new Vector3(x, y, 0);
        }
    }

    private float CalDistance(GameObject obj1, GameObject obj2)
    {
        // The Vector2 casts drop z, so this is the Euclidean distance in the XY plane only.
        var point1 = (Vector2)obj1.transform.position;
        var point2 = (Vector2)obj2.transform.position;
        return Mathf.Sqrt((point1.x - point2.x) * (point1.x - point2.x) + (point1.y - point2.y) * (point1.y - point2.y));
    }

    private void DoMoveAndMarkColor()
    {
        foreach (GameObject point in kMeansPoints)
        {
            float min_distance = 9999;
            GameObject reset_color_object = null;
            foreach (GameObject center in kMeansCenters)
            {
                var distance = CalDistance(center, point);
                // The null check makes the first center win automatically, so a point is still
                // assigned when every distance exceeds the 9999 start value.
                if (distance < min_distance || reset_color_object == null)
                {
                    min_distance = distance;
                    reset_color_object = center;
                }
            }

            // With no centers, the point keeps its previous kind and color.
            if (reset_color_object)
            {
                point.GetComponent<kMeansPoint>().setKind(reset_color_object.GetComponent<kMeansCenter>().kind, reset_color_object.GetComponent<kMeansCenter>().color);
            }
        }
    }

    private void ResetCenters()
    {
        foreach (GameObject center in kMeansCenters)
        {
            var avg_vector2 = new Vector2();
            var count = 0;
            foreach (GameObject point in kMeansPoints)
            {
                if (point.GetComponent<kMeansPoint>().current_kind == center.GetComponent<kMeansCenter>().kind)
                {
                    count++;
                    // This is a running mean. For points at x=2 then x=4, avg goes to 2, then
                    // 2+(4-2)/2=3. A center with no points is moved to the origin, because avg
                    // starts at zero.
                    avg_vector2 += ((Vector2)point.transform.position - avg_vector2) / count;
                }
            }

            center.transform.position = avg_vector2;
        }
    }

    private void DealCenters()
    {
        Debug.Log("Do Step " + current_iteration_time);
        if (!isInitK)
        {
            for (int i = 0; i < K; ++i)
            {
                GameObject o = Instantiate(AcrossSignPrefab);
                o.transform.localScale = new Vector3(2, 2, 1.0f);
                o.AddComponent<kMeansCenter>();
                o.GetComponent<SpriteRenderer>().color = (Color)colors[i];
                o.GetComponent<kMeansCenter>().color = (Color)colors[i];
                o.GetComponent<kMeansCenter>().kind = i + 1;
                kMeansCenters.Add(o);
            }
            
            this.Randomization(kMeansCenters);
            isInitK = true;
            DoMoveAndMarkColor();
        }
        else
        {
            DoMoveAndMarkColor();
        }

        // The post-increment compares the old count before raising it, so scheduling stops once
        // the count reaches iteration_times.
        if (current_iteration_time++ < iteration_times)
        {
            //Call doStep one more time; repeat the chain
            LeanTween.delayedCall(1f, () =>
            {
                // Centers are recomputed before the next assignment, so the last pass shows
                // assignments without a trailing center update.
                ResetCenters();
                doStep();
            });
        }
    }

    private void doStep()
    {
        DealCenters();
    }

    void Start()
    {
        this.GenerateInitPoints(initTotalNumber);
        this.doStep();
    }

    // Update is called once per frame
    void Update()
    {
    }
}
