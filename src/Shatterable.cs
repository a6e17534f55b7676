using System.Collections;
using UnityEngine;

/// <summary>
/// Breaks an object into pre-made fragments. The fragments are the children of this object; they
/// stay hidden until Shatter, then fly apart under physics while the intact mesh is hidden, and
/// disappear after a while. A level reset puts everything back together.
/// </summary>
public class Shatterable : SceneObject
{
    [SerializeField] private Renderer m_IntactRenderer;
    [SerializeField] private float m_FragmentSpreadSpeed = 2.0f;
    [SerializeField] private float m_FragmentMaxAngularVelocity = 360.0f;
    [SerializeField] private float m_TimeFragmentsLastFor = 3.0f;

    private Transform[] m_Fragments;
    private Rigidbody2D[] m_FragmentBodies;
    private Vector3[] m_FragmentLocalPositions;
    private Quaternion[] m_FragmentLocalRotations;
    private Vector3[] m_FragmentLocalScales;

    public bool m_Shattered { get; private set; }

    private void Awake()
    {
        int numFragments = transform.childCount;
        m_Fragments = new Transform[numFragments];
        m_FragmentBodies = new Rigidbody2D[numFragments];
        m_FragmentLocalPositions = new Vector3[numFragments];
        m_FragmentLocalRotations = new Quaternion[numFragments];
        m_FragmentLocalScales = new Vector3[numFragments];

        for (int i = 0; i < numFragments; i++)
        {
            Transform fragment = transform.GetChild(i);
            m_Fragments[i] = fragment;
            m_FragmentLocalPositions[i] = fragment.localPosition;
            m_FragmentLocalRotations[i] = fragment.localRotation;
            m_FragmentLocalScales[i] = fragment.localScale;

            m_FragmentBodies[i] = fragment.GetComponent<Rigidbody2D>();
        }

        PutBackTogether();
    }

    /// <summary>
    /// Shatters with the fragments only spreading out from the centre, e.g. a panel crumbling where it hangs.
    /// </summary>
    public void Shatter()
    {
        Shatter(Vector2.zero);
    }

    /// <summary>
    /// Swaps the intact mesh for the fragments, which all carry the given velocity plus a spread away from
    /// the centre and a random spin. Does nothing if already shattered.
    /// </summary>
    public void Shatter(Vector2 shatterVelocity)
    {
        if (m_Shattered)
        {
            return;
        }
        m_Shattered = true;

        m_IntactRenderer.enabled = false;

        for (int i = 0; i < m_Fragments.Length; i++)
        {
            m_Fragments[i].gameObject.SetActive(true);

            Vector2 spreadDirection = m_Fragments[i].position - transform.position;
            if (spreadDirection.sqrMagnitude < 0.0001f)
            {
                spreadDirection = Vector2.up;
            }

            Rigidbody2D fragmentBody = m_FragmentBodies[i];
            fragmentBody.isKinematic = false;
            fragmentBody.velocity = shatterVelocity + spreadDirection.normalized * m_FragmentSpreadSpeed;
            fragmentBody.angularVelocity = Util.Random(-m_FragmentMaxAngularVelocity, m_FragmentMaxAngularVelocity);
        }

        StopCoroutine("CR_HideFragmentsAfterDelay");
        StartCoroutine("CR_HideFragmentsAfterDelay");
    }

    private IEnumerator CR_HideFragmentsAfterDelay()
    {
        yield return new WaitForSeconds(m_TimeFragmentsLastFor);

        for (int i = 0; i < m_Fragments.Length; i++)
        {
            m_Fragments[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Neither owner of a shatterable resets it, so it restores itself on every level reset.
    /// </summary>
    protected override void Reset()
    {
        StopCoroutine("CR_HideFragmentsAfterDelay");
        PutBackTogether();
    }

    private void PutBackTogether()
    {
        m_Shattered = false;

        m_IntactRenderer.enabled = true;

        for (int i = 0; i < m_Fragments.Length; i++)
        {
            Rigidbody2D fragmentBody = m_FragmentBodies[i];
            fragmentBody.velocity = Vector2.zero;
            fragmentBody.angularVelocity = 0.0f;
            fragmentBody.isKinematic = true;

            m_Fragments[i].localPosition = m_FragmentLocalPositions[i];
            m_Fragments[i].localRotation = m_FragmentLocalRotations[i];
            m_Fragments[i].localScale = m_FragmentLocalScales[i];
            m_Fragments[i].gameObject.SetActive(false);
        }
    }
}
