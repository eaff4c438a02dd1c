namespace LocationBuilder
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using IPDect.CommonLibrary;

	/// <summary>
	/// Описывает текущее состояние приложения. В зависимости от состояния включаются (enabled = true) те
	/// или иные контролы
	/// </summary>
	public class MenuState
	{

		// Event definition
		public event EventHandler StateChange;

		/// <summary>
		/// Holds 64 lists. A state's list sits at the state's integer value minus one, so every
		/// ProgramState value used as an index must be between 1 and 64.
		/// </summary>
		ArrayList controlCollection; //Типа список состояний, каждый из которых собственно — список контролов
		int state = 0;

		public MenuState()
		{
			controlCollection = new ArrayList();
			for (int i = 0; i < 64; i++)
			{
				controlCollection.Add(new ArrayList());
			}

		}

		public ArrayList this[ProgramState index]
		{
			get
			{
				//!или список состояний не создан
				//!или по объекту с таким индексом пустой
				if (controlCollection[(int)index - 1] == null)
				{
					controlCollection[(int)index - 1] = new ArrayList();
				}
				return (ArrayList)controlCollection[(int)index - 1];
			}
		}
		/// <summary>
		/// На входе — какой из флагов добавить к регистру State.
		/// По результатом
		///  — вызывается OnStateChange, если флаг добавлен
		/// </summary>
		public void AddState(ProgramState pg)
		{
			Diag.TraceProgramFlow();
			if (IsSelected(pg) == false)
			{
				// Adding the value is correct only because IsSelected showed the flag absent;
				// adding it twice would corrupt the register.
				state += (int)pg;
				OnStateChange();
			}
			switch (pg)
			{
				case ProgramState.FileLoaded:
					break;
				case ProgramState.RpnFileLoaded:
				case ProgramState.LocationXmlFileLoaded:
				case ProgramState.LocationFileLoaded:
					// Any specific file kind also implies the general FileLoaded flag.
					AddState(ProgramState.FileLoaded);
					break;
			}
			switch (pg)
			{
				case ProgramState.BuildingView:
					break;
				case ProgramState.LocationView:
					// The two views exclude each other: choosing LocationView clears BuildingView.
					RemoveState(ProgramState.BuildingView);
					break;
			}
			switch (pg)
			{
				case ProgramState.LocationXmlFileLoaded:
					// An XML location file also counts as a location file.
					AddState(ProgramState.LocationFileLoaded);
					break;
			}
		}
		/// <summary>
		/// Удаляет любые регистры, записывает нулевой регистр, вызывает SetState
		/// Вот что в результате получается: когда by design все включать выключается
		/// (например — условия для начала новой подготовки файла — сначала удалить все, затем
		/// добавить то, что нужно)
		/// </summary>
		public void Clear()
		{
			Diag.TraceProgramFlow();
			state = 0;
			SetState();
		}
		/// <summary>
		/// На входе — флаг состояния pg 
		/// На выходе — состояние pg в регистре? (в регистре state == показывает текущее состояние глобальных контролов программы)
		/// </summary>
		public bool IsSelected(ProgramState pg)
		{
			Diag.TraceProgramFlow();

			//Если регистр State нулевой, ответ был "нет"
			if (state == 0)
			{
				return false;
			}

			// The register is split greedily, largest flag first. This matches bit flags only when
			// every ProgramState value is a distinct power of two. Example: state 5 with flags 1,
			// 2 and 4 splits into 4 and 1, so IsSelected(1) is true and IsSelected(2) is false.
			int pr = (int)pg, value = state;
			Array bitArray = System.Enum.GetValues(typeof(ProgramState));
			Array.Sort(bitArray);
			Array.Reverse(bitArray);
			foreach (int i in bitArray)
			{

				//!Если value больше либо равно i, верни pr == i
				//(просто создан массив чисел, отсортирован по убыванию, чтобы значения максимальной величины в нем свежими быстрее попадались)
				if (value >= i)
				{
					if (pr == i)
					{
						return true;
					}
					//!value уменьшается
					value -= i;
				}
			}
			return false;
		}

		/// <summary>
		/// Удаляет из регистра state на входе полученное pg (функцией 
		/// State -= pg)
		/// </summary>
		public void RemoveState(ProgramState pg)
		{
			Diag.TraceProgramFlow();
			if (IsSelected(pg))
			{
				state -= (int)pg;
				OnStateChange();
			}

			// FileLoaded is dropped once no specific file flag remains. The check on pg stops the
			// recursive call from repeating.
			if (pg != ProgramState.FileLoaded
				&& !(IsSelected(ProgramState.LocationFileLoaded)
				|| IsSelected(ProgramState.LocationXmlFileLoaded)
				|| IsSelected(ProgramState.RpnFileLoaded)))
			{
				RemoveState(ProgramState.FileLoaded);
			}
			switch (pg)
			{
				case ProgramState.BuildingView:
					break;
				case ProgramState.LocationView:
					// Leaving LocationView returns to BuildingView, so a view flag is set again
					// after the remove.
					AddState(ProgramState.BuildingView);
					break;
			}
		}
		public void SetState()
		{
			Diag.TraceProgramFlow();
			// Each flag is either enabled or disabled here, so every registered control is updated
			// on every call.
			int value = state;
			Array bitArray = System.Enum.GetValues(typeof(ProgramState));
			Array.Sort(bitArray);
			Array.Reverse(bitArray);
			foreach (int i in bitArray)
			{
				//включить те состояния,флаги из State (state переменная класса (в регистре) — текущее состояние программы
				if (value >= i)
				{
					DoState((ProgramState)i);
					value -= i;
				}
				//выключить те состояния, в которых программа не участвует на данном этапе
				else
				{
					DontState((ProgramState)i);
				}
			}
		}

		protected void OnStateChange()
		{
			Diag.TraceProgramFlow();
			if (StateChange != null)
			{
				StateChange(this, new EventArgs());
			}
		}
		/// <summary>
		/// Команда перебирает все элементы из ArrayList'ов, принадлежащих состоянию pg, и включает
		/// их (в зависимости от типа)
		/// </summary>
		void DoState(ProgramState pg)
		{
			Diag.TraceProgramFlow();
			// Items that are not menu items or combo boxes are cast to Control, so only these
			// types may be registered.
			foreach (object item in this[pg])
			{
				if (item is MenuItem)
				{
					((MenuItem)item).Enabled = true;
				}
				else if (item is ToolStripMenuItem)
				{
					((ToolStripMenuItem)item).Enabled = true;
				}
				else if (item is ToolStripComboBox)
				{
					((ToolStripComboBox)item).Enabled = true;
				}
				else
				{
					((Control)item).Enabled = true;
				}
			}
		}
		/// <summary>
		/// Выполняется вместо DoState то состояние (флаг), которое по прошедшему ходу программы
		/// не участвует (то есть это реальным флагом в регистре состояния не является для текущей программы)
		/// </summary>
		void DontState(ProgramState pg)
		{
			Diag.TraceProgramFlow();

			foreach (object item in this[pg])
			{
				if (item is MenuItem)
				{
					((MenuItem)item).Enabled = false;
				}
				else if (item is ToolStripMenuItem)
				{
					((ToolStripMenuItem)item).Enabled = false;
				}
				else if (item is ToolStripComboBox)
				{
					((ToolStripComboBox)item).Enabled = false;
				}
				else
				{
					((Control)item).Enabled = false;
				}
			}
		}
	}
}
