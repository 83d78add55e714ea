/*
 * Spawns the fact and fiction pieces of an engine and either fires them out of the spawn point or
 * hangs them straight onto their machine segments. ParseData is the entry point in normal play.
 * The XML path runs only in the testing scene. Which path ParseTips takes depends on
 * engineComplete, which starts true, so SetCompletedState(false) must be called before ParseData
 * for pieces to be launched. Each launch shares one state: the launch trajectory, the time of the
 * last shot, and the sprite depth counter. Every launch also shakes the camera, emits sparks and
 * plays the shoot sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Xml;
using ResistanceAcademy;

public class FictionEngineConstructor : MonoBehaviour
{
    public GameObject EmptyGameObject;
    public GameObject FictionEnginePiecePrefab;

    public TextAsset xml;
    public Transform spawnPoint;
    public CameraShakeTwoDimensions CameraShake;
    public Transform FictionEnginePieceParent;
    public Transform FactEnginePieceParent;
    public List<ParticleSystem> SpawnSparks;
    public EstablishViewingFrustrum frustrum;

    public BoxCollider spinButtonCollider;
    public GameObject FactRotorblade;
    public GameObject FictionRotorBlade;
    public bool inTesting;
    private bool engineComplete = true;
    /// <summary>
    /// This is the next UI depth handed to spawned pieces. SetLayer and ParseTipsXML raise it as
    /// pieces appear, so later pieces draw above earlier ones.
    /// </summary>
    private int depthOfSpawnedSprite = 14;
    public bool CheckOutOfBounds = true;
    public int SpawnLayer = 15;


    private bool incrementing = true;
    /// <summary>
    /// This is the horizontal launch speed. IncrementLaunchTrajectory sweeps it back and forth, so
    /// pieces fan out instead of stacking.
    /// </summary>
    private float launchTrajectory = -6;
    private float timeLastFired;

    void Update()
    {
    }

    void Start()
    {
        // If nothing is assigned in the inspector, the component falls back to a shake component
        // on a parent object.
        if (CameraShake == null)
            CameraShake = GetComponentInParent<CameraShakeTwoDimensions>();

        // Note: this is ONLY used in the testing scene
        if (inTesting)
            StartCoroutine(ParseTipsXML(xml.text));
    }

    /// <summary>
    /// Starting from -6, the values go -5, -4 and so on up to 7. At 7, which is above 6, the
    /// direction flips. The values then go down to -7, which is below -6, and flip again. The shots
    /// therefore use x speeds between -7 and 7.
    /// </summary>
    private void IncrementLaunchTrajectory()
    {
        if (incrementing)
        {
            launchTrajectory += 1;

            if (launchTrajectory > 6)
            {
                incrementing = false;
                return;
            }
        }
        else
        {
            launchTrajectory -= 1;

            if (launchTrajectory < -6)
            {
                incrementing = true;
            }
        }
    }

    public void SetCompletedState(bool b)
    {
        engineComplete = b;
    }

    public void ParseData(FictionEngineData definition)
    {
        StartCoroutine(ParseTips(definition));
    }

    IEnumerator ParseTips(FictionEngineData definition)
    {
        // While the engine is incomplete, every piece is launched with a 0.1 s gap between pieces.
        // In this branch, only fact pieces get their sprite and label depths set through SetLayer.
        if (!engineComplete)
        {
            foreach (string s in definition.Facts)
            {
                GameObject k = NGUITools.AddChild(FactEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                k.name = "Piece; T - " + s;
                FictionEnginePiece h = k.GetComponent<FictionEnginePiece>();
                h.SetValue(s, true, depthOfSpawnedSprite, frustrum);
                h.ProvideCameraShakeClass(CameraShake);

                SetLayer(h);
                FireObject(true, k);

                yield return new WaitForSeconds(0.1f);
            }

            foreach (string s in definition.Fictions)
            {
                GameObject k = NGUITools.AddChild(FictionEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                k.name = "Piece; F - " + s;
                FictionEnginePiece h = k.GetComponent<FictionEnginePiece>();
                h.SetValue(s, false, depthOfSpawnedSprite, frustrum);
                h.ProvideCameraShakeClass(CameraShake);
                FireObject(true, k);

                yield return new WaitForSeconds(0.1f);
            }
        }
        else // the FE has already been completed, so position all the elements in the correct places.
        {
            // Segments are matched to strings by position. The blade needs at least as many
            // segments as there are facts or fictions, or the indexing below goes out of range.
            FictionEngineMachineSegment[] fictions = FictionRotorBlade.GetComponentsInChildren<FictionEngineMachineSegment>();
            FictionEngineMachineSegment[] facts = FactRotorblade.GetComponentsInChildren<FictionEngineMachineSegment>();

            int i = 0;
            foreach (string s in definition.Facts)
            {
                GameObject k = NGUITools.AddChild(FictionEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                k.name = "Piece; T - " + s;
                FictionEnginePiece h = k.GetComponent<FictionEnginePiece>();
                h.SetValue(s, true, depthOfSpawnedSprite, frustrum);
                h.ProvideCameraShakeClass(CameraShake);

                // LinkObject turns the light to untested, so marking it correct has to come after
                // the link for the correct light to stick.
                facts[i].LinkObject(h);
                facts[i].SetColorOfLight(AssignmentState.CorrectlyAssigned);

                k.GetComponent<FictionEnginePiece>().SetSpringJoint(facts[i].GetComponent<Rigidbody2D>());

                // Fact pieces are spun with +15 torque and fiction pieces with -15.
                k.GetComponent<Rigidbody2D>().AddTorque(15, ForceMode2D.Force);
                k.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(20, 100), ForceMode2D.Force);

                i++;
            }

            i = 0;

            foreach (string s in definition.Fictions)
            {
                GameObject k = NGUITools.AddChild(FictionEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                k.name = "Piece; F - " + s;
                FictionEnginePiece h = k.GetComponent<FictionEnginePiece>();
                h.SetValue(s, false, depthOfSpawnedSprite, frustrum);
                h.ProvideCameraShakeClass(CameraShake);

                fictions[i].LinkObject(h);
                fictions[i].SetColorOfLight(AssignmentState.CorrectlyAssigned);

                k.GetComponent<FictionEnginePiece>().SetSpringJoint(fictions[i].GetComponent<Rigidbody2D>());

                k.GetComponent<Rigidbody2D>().AddTorque(-15, ForceMode2D.Force);
                k.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(20, 100), ForceMode2D.Force);
                i++;
            }

            // With every piece already placed, the spin button's collider is switched off.
            spinButtonCollider.enabled = false;
        }
    }

    /// <summary>
    /// The sprite takes the current depth and the label takes the depth one above it. For example,
    /// at 14 the sprite gets 14 and the label gets 15, and the next piece's sprite also starts at
    /// 15.
    /// </summary>
    private void SetLayer(FictionEnginePiece fictionEnginePiece)
    {
        fictionEnginePiece.GetComponentInChildren<UISprite>().depth = depthOfSpawnedSprite;
        depthOfSpawnedSprite++;

        fictionEnginePiece.GetComponentInChildren<UILabel>().depth = depthOfSpawnedSprite;
    }

    IEnumerator ParseTipsXML(string fictionEngineXML) //this is the actual or sane version.
    {
        // Each Engine node holds C children. Each C child gives the sentence through its S text
        // and the kind through its V text, where any value other than "0" counts as a tip.
        List<XMLNode> nodes = XMLNodeHandler.convert(fictionEngineXML).GetNodesOfType("Engine");
        
        foreach (XMLNode engine in nodes)
        {
            string gameObjectName = engine.GetAttribute("Name");
            List<XMLNode> nodess = engine.GetNodesOfType("C");
            foreach (XMLNode cf_Node in nodess)
            {
                string sentenceData = cf_Node.GetTextNode("S");
                bool isTip = cf_Node.GetTextNode("V").Trim() != "0";
                GameObject c;
                if (isTip)
                {
                    c = NGUITools.AddChild(FictionEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                    // The object name uses at most the first 15 characters of the sentence, so
                    // short sentences are used whole.
                    c.name = "Piece; T - " + sentenceData.Substring(0, Mathf.Min(15, sentenceData.Length));
                }
                else
                {
                    c = NGUITools.AddChild(FactEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                    c.name = "Piece; F - " + sentenceData.Substring(0, Mathf.Min(15, sentenceData.Length));
                }

                FictionEnginePiece f = c.GetComponent<FictionEnginePiece>();
                f.SetValue(sentenceData, isTip, depthOfSpawnedSprite, frustrum);
                f.ProvideCameraShakeClass(CameraShake);
                FireObject(true, c);
                // Each piece reserves two depth steps, one for its sprite and one for its label.
                depthOfSpawnedSprite += 2;
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    /// <summary>
    /// The noDelay argument is not read. This overload always fires and records the time, so it
    /// also resets the throttle used by the one-argument overload.
    /// </summary>
    public void FireObject(bool noDelay, GameObject enginePiece)
    {
        timeLastFired = Time.time;

        enginePiece.transform.position = spawnPoint.position;
        Rigidbody2D rb = enginePiece.GetComponentInChildren<Rigidbody2D>();
        rb.velocity = new Vector2(launchTrajectory, 12);
        // The integer overload of Random.Range is used, so the spin is a whole number from -52 to
        // 51.
        rb.angularVelocity = Random.Range(-52, 52);

        if (CameraShake)
            CameraShake.Shake(10);

        foreach (ParticleSystem system in SpawnSparks)
        {
            system.Emit(25);
        }

        // The sweep advances after each shot, so the next piece leaves at a different angle.
        IncrementLaunchTrajectory();

        AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-Shoot", transform, 1f, 0, true);
    }

    /// <summary>
    /// Was set to public FireObject(GameObject enginePiece)
    /// but we needed it to be void;
    /// the reason this bug arrived was because we wanted to 
    /// pull the data from the XML into GameObjects and onto the screen
    /// without delay - at the beginning of the scene load.
    /// Because we split up the code (sane),
    /// we needed the functions / thier locations to be known to them.
    /// </summary>

    public void FireObject(GameObject enginePiece)
    {
        // This overload fires only while CheckOutOfBounds is set and more than 0.1 s has passed
        // since the last shot, from either overload. Calls that come closer together are dropped.
        if (CheckOutOfBounds && Time.time > timeLastFired + 0.1f)
        {
            timeLastFired = Time.time;

            enginePiece.transform.position = spawnPoint.position;
            Rigidbody2D rb = enginePiece.GetComponentInChildren<Rigidbody2D>();
            rb.velocity = new Vector2(launchTrajectory, 12);
            rb.angularVelocity = Random.Range(-52, 52);

            if (CameraShake)
                CameraShake.Shake(10);

            foreach (ParticleSystem system in SpawnSparks)
            {
                system.Emit(25);
            }

            IncrementLaunchTrajectory();
            AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-Shoot", transform, 1f, 0, true);
        }
    }

    /// <summary>
    /// Turning this off stops the one-argument FireObject from relaunching pieces.
    /// </summary>
    public void CheckingIfOutOfBounds(bool b)
    {
        CheckOutOfBounds = b;
    }
}
