/*
 * Shows reaction, race and total times from the scene's RacerScript on two sets of TextMeshPro
 * labels. Start writes the headings, and Update fills each reading in once, using the two public
 * flags as latches.
 */
using UnityEngine;
using TMPro;

public class CalculatingNumbers : MonoBehaviour
{

    /// <summary>
    /// This searches the scene on every access, and Update reads it several times each frame.
    /// </summary>
    public RacerScript racer { get => FindAnyObjectByType<RacerScript>(); }
    public bool shouldDoReaction = true;
    public bool shouldDoRace = true;

    public TextMeshPro reaction1;
    public TextMeshPro reaction2;
    public TextMeshPro race1;
    public TextMeshPro race2;
    public TextMeshPro total1;
    public TextMeshPro total2;
    void Start()
    {
        reaction1.text = "Reaction Time";
        reaction2.text = "Reaction Time";
        race1.text = "Race Time";
        race2.text = "Race Time";
        total1.text = "Total Time";
        total2.text = "Total Time";
    }

    // Update is called once per frame
    void Update()
    {
        // The reaction time appears once it turns positive. Clearing the flag freezes that text,
        // so later changes to reactionTime are not shown.
        if(racer.reactionTime > 0 && shouldDoReaction)
        {
            reaction1.text = "Reaction Time\n" + racer.reactionTime.ToString("F3") + "s";
            reaction2.text = reaction1.text;
            shouldDoReaction = false;
        }
        if(racer.raceFinished && shouldDoRace)
        {
            race1.text = "Race Time\n" + racer.raceTime.ToString("F3") + "s";
            // The total is reaction plus race time with three decimals. For example, 0.250 plus
            // 5.100 is shown as "5.350s".
            total1.text = "Total Time\n" + (racer.reactionTime + racer.raceTime).ToString("F3") + "s";
            race2.text = race1.text;
            total2.text = total1.text;
            shouldDoRace = false;
        }
    }
}
