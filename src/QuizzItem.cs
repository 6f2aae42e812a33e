/*
 * Fills one quiz entry from DataManager and passes edit and delete requests to the panel that owns
 * it. Init looks up the quiz and its responses by id and shows the title, question and information
 * with diacritics removed. It then fills one response row for each UIResponses entry. DeleteQuizz
 * and UpdateQuizz hand this item to QuizzPanel, which must be assigned before either runs.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using DataSql;
using UnityEngine.UI;

[System.Serializable]
public class UIQuizzResponse {
    public Image Correct;
    public TMP_Text Text;        
}

public class QuizzItem : MonoBehaviour {
    public TMP_Text Title;
    public TMP_Text UIQuestion;
    public TMP_Text Information;

    public List<UIQuizzResponse> UIResponses;

    public UIQuizzPanel QuizzPanel { set; get; }
    public Quizz Quizz { get; set; }
    public List<QuizzResponse> Responses { get; set; }

    private void Start() {
    }

    private void Update() {
    }

    public void Init(int idQuizz) {
        Quizz = DataManager.Get.GetQuizz(idQuizz);
        Responses = DataManager.Get.GetQuizzResponses(idQuizz);

        Title.text = Utils.RemoveDiacritics(Quizz.Title);
        UIQuestion.text = Utils.RemoveDiacritics(Quizz.Question);
        Information.text = Utils.RemoveDiacritics(Quizz.Information);

        // A row with no matching response is hidden through the parent of its Correct image, and
        // responses past the number of rows are not displayed.
        for (int i = 0; i < UIResponses.Count; ++i) {
            if (i >= Responses.Count) {
                UIResponses[i].Correct.transform.parent.gameObject.SetActive(false);
                continue;
            }
            UIResponses[i].Correct.transform.parent.gameObject.SetActive(true);
            // Correctness is shown by alpha only: the image keeps its RGB colour and is set fully
            // transparent (0) for a wrong response or opaque (1) for a right one.
            Color color = UIResponses[i].Correct.color;
            if (Responses[i].Correct == false) {
                color.a = 0f;
            }
            else {
                color.a = 1f;
            }
            UIResponses[i].Correct.color = color;
            UIResponses[i].Text.text = Utils.RemoveDiacritics(Responses[i].Response);
        }
    }

    public void DeleteQuizz() {
        QuizzPanel.Delete(this);
    }

    public void UpdateQuizz() {
        QuizzPanel.UpdateQuizz(this);
    }
}
