/*
 * Shows or hides the scenario UI. OnStart sets at once whether messages may proceed, then delays
 * the panel changes by two frames. The state advances both immediately and again when the delayed
 * work runs; VisibleScenarioUI forces the dialog canvases on when showing.
 */
using System;
using Gemini.Tutorial;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生 System シナリオUI制御
	/// </summary>
	public class ScSysScenarioShowUI : ScenarioCommand
	{
		/// <summary>
		/// シナリオUI表示の設定
		/// </summary>
		[SerializeField]
		string showType;

		public ScSysScenarioShowUI()
		{

		}

		public ScSysScenarioShowUI(string showType)
		{
			this.showType = showType;
		}

		public override void OnStart(ScenarioMainModel model)
		{
			var visible = showType == "visible";
			// Messages may proceed only while the UI is hidden; showType must be exactly "visible"
			// to show it.
			model.ScenarioMainMessageWindowPanel.CanProceedMessage = !visible;

			// Declared before Subscribe so the delayed callback can dispose its own subscription;
			// by the time that callback runs, the variable already holds it.
			IDisposable onDelayCall = null;
			onDelayCall = Observable.DelayFrame(Observable.Return(Unit.Default), 2).Subscribe(_ =>
			{
				if (visible)
				{
					VisibleScenarioUI(model);
				}
				else
				{
					model.ScenarioMainMessageWindowPanel.SetScenarioText(null, "", "");
				}

				model.ScenarioMainButtonPanel.gameObject.SetActive(visible);
				model.ScenarioMainLogPanel.gameObject.SetActive(false);
				model.ScenarioMainMessageWindowPanel.ShowMessageWindow(visible);
				model.ScenarioMainMessageWindowPanel.EndScenario();
				model.ScenarioMainMessageWindowPanel.InvokeSystem();

				onDelayCall?.Dispose();
				onDelayCall = null;
				ToNextState();
			});


			ToNextState();
		}

		/// <summary>
		/// シナリオUIを強制表示させるメソッド
		/// </summary>
		private void VisibleScenarioUI(ScenarioMainModel model)
		{
			var canvas = GameObject.Find("PageDialogViewLayer")?.GetComponent<Canvas>();
			// If the layer object or its Canvas is missing, the dialog canvases are left untouched
			// as well.
			if (canvas == null)
			{
				return;
			}

			canvas.enabled = true;
			var cGroup = canvas.GetComponent<CanvasGroup>();
			if (cGroup != null)
			{
				cGroup.alpha = 1;
			}

			foreach (var item in model.ScenarioDialogCanvases)
			{
				if (item == null)
				{
					continue;
				}

				item.enabled = true;
			}
		}
	}
}
