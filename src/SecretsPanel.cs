/*
 * Refreshes and fills a scrolling list of secret objectives. Load finds each objective's entry by
 * its Name under Mover, so the names must match the entries the list holds. It sets the completion
 * state on every call and rewrites translated text only when refreshLanguage is true. PopulateList
 * adds the objectives in the same group order inside one batch.
 */
using UnityEngine;


/// <summary>
/// Lists every objective in each group of GalvoTix.Objectives.Secrets.
/// </summary>
public class SecretsPanel : ObjectivesPanel {
    protected override void Load(bool refreshLanguage) {
        foreach (var kvp in GalvoTix.Objectives.Secrets) {
            for (int i = 0; i < kvp.Value.Count; i++) {
				var objective = kvp.Value[i];
                var name = objective.Name;
                Color c;
                // Completed entries use full opacity and the ClosedEnabled state; the others use
                // alpha 0.5 and Closed, and the same colour is applied to both the title and the
                // icon.
                if (objective.isCompleted) {
                    c = new Color(1, 1, 1, 1);
                    _scrollTransform.FindChild(string.Format("Mover/{0}/Container/Icon Background", name)).GetComponent<UIStateToggleBtn>().SetToggleState("ClosedEnabled");
                }
                else {
                    c = new Color(1, 1, 1, 0.5f);
                    _scrollTransform.FindChild(string.Format("Mover/{0}/Container/Icon Background", name)).GetComponent<UIStateToggleBtn>().SetToggleState("Closed");
                }
                _scrollTransform.FindChild(string.Format("Mover/{0}/Container/Title/control_text", name)).GetComponent<SpriteText>().SetColor(c);
                _scrollTransform.FindChild(string.Format("Mover/{0}/Container/Icon Background/Icon", name)).GetComponent<UIButton>().SetColor(c);

                if (refreshLanguage) {
					// The language is recorded inside the loop, so it is only updated when at
					// least one secret exists.
					_lastLoadedLanguage = GalvoTix.Language.CurrentLanguage;
                    _scrollTransform.FindChild(string.Format("Mover/{0}/Container/Title", name)).GetComponent<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation(objective, false);
                    _scrollTransform.FindChild(string.Format("Mover/{0}/Container/Description", name)).GetComponent<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation(objective, true);
                    // The prize line starts with a colour tag placed before the translated label.
                    _scrollTransform.FindChild(string.Format("Mover/{0}/Container/Prize", name)).GetComponent<UIStateToggleBtn>().Text = string.Format("[#ffd800] {0} : {1}", GalvoTix.Language.GetTranslation("reward"), objective.Prize);
                }
            }
        }

        // The back button and the heading are translated once, outside the per-objective loop.
        if (refreshLanguage) {
            _transform.FindChild("Group/Button Back").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("back");
            _transform.FindChild("Group/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("secrets");
        }
    } // Load

    protected override void PopulateList() {
        scrollList.BeginBatch();
        foreach (var kvp in GalvoTix.Objectives.Secrets) {
            for (int i = 0; i < kvp.Value.Count; i++) {
                AddItemToList(kvp.Value[i]);
            }
        }
        scrollList.EndBatch();
    } // PopulateList
} // class SecretsPanel
