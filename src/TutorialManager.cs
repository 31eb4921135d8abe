using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Runs the tutorials of a scene one step at a time: the panel shows the step's message and its
/// marker points at the step's target. The player completes a step through NextStep; a finished
/// tutorial is saved.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	#region # SINGLETON #

	private static TutorialManager _instance;
	public static TutorialManager Instance { get{ return _instance; } }

	#endregion

	#region # CONFIG #

	[SerializeField]
	private List<Tutorial> _tutorials = new List<Tutorial>();

	[SerializeField]
	private GameObject _panel;

	[SerializeField]
	private Text _message;

	#endregion

	private Tutorial _current;

	#region # METHODS #

	private void Awake()
	{
		_instance = this;
		_panel.SetActive(false);
	}

	public Tutorial GetTutorialByIndex(int index)
	{
		return _tutorials[index];
	}

	public Tutorial GetTutorialById(int id)
	{
		return _tutorials.Find(t => t.Id == id);
	}

	public void ContinueTutorial(int index)
	{
		_current = _tutorials[index];
		ShowStep();
	}

	// Called by the panel's button
	public void NextStep()
	{
		if(_current == null)
		{
			return;
		}
		_current.CurrentStep++;
		ShowStep();
	}

	private void ShowStep()
	{
		Tutorial tutorial = _current;
		List<Tutorial.TargetType> steps = tutorial.Steps;
		for(int i = 0; i < steps.Count; i++)
		{
			steps[i].Show(false);
		}

		if(tutorial.CurrentStep < steps.Count)
		{
			_panel.SetActive(true);
			_message.text = steps[tutorial.CurrentStep].Message;
			steps[tutorial.CurrentStep].Show(true);
		}
		else
		{
			// Last step done
			_panel.SetActive(false);
			_current = null;
			List<int> finished = SaveManager.Instance.Data.FinishedTutorials;
			if(!finished.Contains(tutorial.Id))
			{
				finished.Add(tutorial.Id);
			}
			SaveManager.Instance.Save();
		}
		tutorial.OnStepChanged.Invoke(tutorial);
	}

	private void LateUpdate()
	{
		if(_current != null)
		{
			_current.Steps[_current.CurrentStep].Follow();
		}
	}

	#endregion

	#region # CLASSES #

	[Serializable]
	public class TutorialEvent : UnityEvent<Tutorial>
	{
	}

	[Serializable]
	public class Tutorial
	{
		[SerializeField]
		private int _id;

		[SerializeField]
		private int _currentStep;

		[SerializeField]
		private List<TargetType> _steps = new List<TargetType>();

		// Raised on every step change, the end included
		[SerializeField]
		private TutorialEvent _onStepChanged = new TutorialEvent();

		public int Id { get { return _id; } }
		public List<TargetType> Steps { get { return _steps; } }
		public TutorialEvent OnStepChanged { get { return _onStepChanged; } }

		public int CurrentStep
		{
			get { return _currentStep; }
			set { _currentStep = value; }
		}

		public void AddStepAt(TargetType step, int index)
		{
			_steps.Insert(index, step);
		}

		[Serializable]
		public class TargetType
		{
			[SerializeField]
			private string _message;

			// UI object pointing at the target; a button on it may call NextStep
			[SerializeField]
			private RectTransform _marker;

			// Scene wiring of the step, e.g. Manager.EnableClicks(false)
			[SerializeField]
			private UnityEvent _onShow = new UnityEvent();

			private Transform _target;

			public string Message { get { return _message; } }

			public void SetNewTarget(Transform target)
			{
				_target = target;
			}

			public void Show(bool show)
			{
				if(_marker)
				{
					_marker.gameObject.SetActive(show);
				}
				if(show)
				{
					_onShow.Invoke();
				}
			}

			// A UI target is followed as it is, a world target through its screen point
			public void Follow()
			{
				if(!_marker || !_target)
				{
					return;
				}
				if(_target is RectTransform)
				{
					_marker.position = _target.position;
				}
				else
				{
					_marker.position = Camera.main.WorldToScreenPoint(_target.position);
				}
			}
		}
	}

	#endregion
}
