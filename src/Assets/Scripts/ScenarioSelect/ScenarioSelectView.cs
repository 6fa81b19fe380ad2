/*
 * Builds the scenario selection screen: on Start it shows the continue button only when the save
 * singleton has a current scenario, then spawns one button per saved scenario. Picking a button
 * loads that scenario by ID into the save before switching to the Scenario scene; continue
 * switches scene directly, without loading anything first.
 */
using System.Collections.Generic;
using UnityEngine;
using JalraTra.Core.SceneManagement;
using JalraTra.Core.Common;
using UnityEngine.UI;

public class ScenarioSelectView : MonoBehaviour
{
    [SerializeField] Transform _ButtonContainer = null;
    [SerializeField] GameObject _ButtonPrefab = null;
    [SerializeField] Button _ContinueButton = null;

    ScenarioInstance _CurrentScenario = null;
    List<ScenarioSelectButton> _SpawnedButton = new List<ScenarioSelectButton>();

    void Start()
    {
        _ContinueButton.gameObject.SetActive(Singleton<PrideRixSave>.Instance.CurrentScenario != null);

            SpawnScenarioButtons();


        
    }

    void Update()
    {

    }

    public void HandleContinueClicked()
    {
        LoadScenarioView();
    }

    void SpawnScenarioButtons()
    {
        for (int i = 0; i < Singleton<PrideRixSave>.Instance.Scenarios.Length; i++)
        {
            GameObject button = GameObject.Instantiate(_ButtonPrefab, Vector3.zero, Quaternion.identity);
            // Passing false keeps the prefab's local position, rotation and scale instead of its
            // world ones, so the button lays out inside the container; scale is then forced to
            // one.
            button.transform.SetParent(_ButtonContainer, false);
            button.transform.localScale = Vector3.one;

            var buttonController = button.GetComponent<ScenarioSelectButton>();
            // A prefab lacking ScenarioSelectButton is still spawned but gets no data, tracking or
            // click handler.
            if (buttonController)
            {
                buttonController.SetData(Singleton<PrideRixSave>.Instance.Scenarios[i]);
                _SpawnedButton.Add(buttonController);
                buttonController.OnClicked += HandleButtonClicked;
            }
        }
    }

    void HandleButtonClicked(ScenarioSelectButton button)
    {
        // The chosen scenario is loaded into the save before the scene switch starts.
        Singleton<PrideRixSave>.Instance.LoadScenario(button.Data.ID);
        LoadScenarioView();
    }

    void LoadScenarioView()
    {
        var scenarioLoadDef = new SceneLoader.SceneLoadDefinition("Scenario");
        Singleton<SceneLoader>.Instance.LoadScene(scenarioLoadDef);
    }
}
