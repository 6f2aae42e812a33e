using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DataSql;
/// <summary>
/// Quiz overlay: a question with up to Responses.Count answers; validating always moves to the
/// space's follow-on space.
/// </summary>
public class UIMediaQuizz : MonoBehaviour
{
    public Text Question;
    public List<UIResponse> Responses;
    public ToggleGroup ResponseGroup;
    public Button ValidateBtn;
    public Text Msg;

    private const string MULTIPLE_CHOICE = "Choisissez la ou les bonnes réponses";
    private const string SINGLE_CHOICE = "Choisissez la bonne réponse";

    public SpaceSphere SpaceSphere { get; set; }

    /// <summary>
    /// Captured at Init because SpaceSphere.Space changes once another space is displayed.
    /// </summary>
    private int mOnEndedIdSpace = -1;
    private List<int> mIndexCorrectResponse = new List<int>();
    
    // donnees
    private Quizz mQuizz;
    private List<QuizzResponse> mQuizzResponses;
    private DataManager mData;
    public DataManager Data
    {
        get
        {
            if (mData == null) mData = DataManager.Get;
            return mData;
        }
    }
    private void Update()
    {
        // Validation needs at least one checked answer.
        ValidateBtn.interactable = IsOneToggleIsOn();
    }

    /// <summary>
    /// Parce que l'objet n'est pas initialisé quand on veut le choisir
    /// </summary>
    /// <param name="quizz"></param>
    public void Init(Quizz quizz)
    {
        gameObject.SetActive(true);
        mQuizz = quizz;
        mQuizzResponses = Data.GetQuizzResponses(mQuizz.Id);
        mOnEndedIdSpace = SpaceSphere.Space.IdSpaceOnEnded;

        GeneratePanel();
        GenerateResponse();
    }

    public void Validate()
    {
        SpaceSphere.Display(mOnEndedIdSpace, true);
    }

    /// <summary>
    /// Génère la question
    /// </summary>
    private void GeneratePanel()
    {
        Question.text = mQuizz.Question;
    }

    /// <summary>
    /// Génére les réponses à partir de la question avec les informations de la quizz
    /// </summary>
    private void GenerateResponse()
    {
        mIndexCorrectResponse.Clear();
        // Assumes no more responses than UI slots; extra responses would index past Responses.
        for (int i = 0; i < mQuizzResponses.Count; i++)
        {
            Responses[i].gameObject.SetActive(true);
            if (i == 0) Responses[i].Setup(mQuizzResponses[i], true);
            else Responses[i].Setup(mQuizzResponses[i], false);

            if (mQuizzResponses[i].Correct) mIndexCorrectResponse.Add(i);
        }

        for (int i = mQuizzResponses.Count; i < Responses.Count; i++)
        {
            Responses[i].gameObject.SetActive(false);
        }

        foreach (UIResponse response in Responses)
        {
            // With several correct answers toggles are freed from the group to allow multiple
            // checks; otherwise the group enforces a single choice.
            if (mIndexCorrectResponse.Count > 1) response.Toggle.group = null;
            else response.Toggle.group = ResponseGroup;
        }

        if (mIndexCorrectResponse.Count > 1) Msg.text = MULTIPLE_CHOICE;
        else Msg.text = SINGLE_CHOICE;
    }

    /// <summary>
    /// Permet de vérifier les réponses avec les bonnes réponses
    /// </summary>
    /// <returns>True si bonnes réponses, sinon false</returns>
    private bool CheckResponse()
    {
        foreach (int index in mIndexCorrectResponse)
        {
            if (!Responses[index].Toggle.isOn) return false;
        }

        return true;
    }

    /// <summary>
    /// Vérefie si une des réponses a été cochée
    /// </summary>
    /// <returns>True si une réponse, sinon false</returns>
    private bool IsOneToggleIsOn()
    {
        foreach (UIResponse response in Responses)
        {
            if (response.Toggle.isOn) return true;
        }

        return false;
    }
}
