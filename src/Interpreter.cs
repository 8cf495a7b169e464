/*
 * Runs a compiled program, stored as a list of 64-bit words, inside a Unity scene. Each opcode
 * word is looked up in InterpreterMapper and runs a parameterless handler, bound by reflection
 * from "code|MethodName" lines to a method of this class or of an InteropBase object. OnUpdate
 * spends a short wall-clock budget each frame running handlers. Handlers read inline operands with
 * Next/NextValue and pass values through the current task's stack, myLocalMemory, whose call
 * frames start at the offsets kept in myLocalIndex. When Index is -1, the earliest due entry in
 * TaskIndices resumes; these entries come from the start task, Delay and CallSubAsync. Run needs
 * Program and AllEntries to be loaded first, and Stop tears down every control, body and resource
 * and also clears Program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using December;
using NAudio;

/// <summary>
/// The overrides of DecemberAccess (Pop, Push, ReadReference, ReadValue, Write, WorkPath,
/// PrintDebug) are the memory interface that external InteropBase handlers share with the built-in
/// handlers below.
/// </summary>
public class Interpreter:DecemberAccess
{

	//能力解释表
	private bool WithDebug = false;
	public List<System.Reflection.Assembly> ExternAssemblies;
	public List<InteropBase> ExternObjects;
	/// <summary>
	/// Maps an opcode to its bound handler. If Program holds a code with no entry, the indexer in
	/// OnUpdate throws; the exception is caught, logged, and execution goes on at the next word.
	/// </summary>
	public SortedList<long,InterpretHandler> InterpreterMapper;

	/// <summary>
	/// Handlers take no arguments and return nothing: every input comes from inline operands in
	/// Program or from the stack.
	/// </summary>
	public delegate void InterpretHandler();

	/// <summary>
	/// Global slots addressed by MReference.Address from zero. Apply grows this list and Run clears
	/// it.
	/// </summary>
	public List<IMemory> myMemory;
	/// <summary>
	/// Serves the running task as both operand stack and local variables. An MLocalReference
	/// address is added to myLocalIndex.Last() to find its slot.
	/// </summary>
	public List<IMemory> myLocalMemory;
	/// <summary>
	/// Stack of frame base offsets into myLocalMemory. CallSub/CallFunction push one, and
	/// PopGoto/PopReturn remove one.
	/// </summary>
	public List<int> myLocalIndex;
	/// <summary>
	/// Index is the program counter. After each handler the loop advances it by one, so handlers
	/// leave it on the last word they used. The value -1 means no task is running. LineIndex is the
	/// source line last reported by DragExecution.
	/// </summary>
	public int Index,LineIndex;
	public Number64 P;
	/// <summary>
	/// Event name of the running task. End, Jump and a return to an empty stack remove it from
	/// TriggeredEvents.
	/// </summary>
	public string EventName;

	/// <summary>
	/// Suspended tasks. Each keeps its due time on the RunTime clock, the word index to resume
	/// after, its own stack and frame list, and its event name.
	/// </summary>
	public List<CallThreadInfo> TaskIndices;
	public SortedDictionary<string,int> TriggeredEvents;
	public List<long> Program;
	/// <summary>
	/// Entry name to word index. CallSub, CallFunction and CallSubAsync look names up in lowercase,
	/// so only names stored in lowercase can be called.
	/// </summary>
	public SortedDictionary<string,int> AllEntries;

	/// <summary>
	/// Source line numbers where DragExecution pauses when AmDebug is set.
	/// </summary>
	public List<int> AllBreakpoints;
	/// <summary>
	/// Name arrays indexed by the ids that DragExpression and DragSolver read from Program.
	/// </summary>
	public List<string[]> AllDebugNames;
	public List<string> ReferenceNames;
	/// <summary>
	/// One name list per active call. DragSolver pushes a list, and PopGoto/PopReturn pop one if
	/// any are left.
	/// </summary>
	public Stack<List<string>> LocalReferenceNames;

	/// <summary>
	/// RunCheck is true only while OnUpdate is inside its loop. AmBusy holds the loop until
	/// something clears it, such as the Input callback or Stop.
	/// </summary>
	public bool HasRes,HasSharedRes,RunCheck,AmRunning,AmPause,AmOnestep,AmBusy;
	/// <summary>
	/// StringResult is set by Jump and cleared by Run. It still holds the value after Stop, so a
	/// caller can read it once the program has exited.
	/// </summary>
	public string StringResult,StartPath,WorkPathName,Filename,PrivatePath,SharedPath;

	public NetControl Networks;
	public bool AmDebug;

	/// <summary>
	/// Invoked by Stop, and by Pause when it pauses or resumes.
	/// </summary>
	public UnityEvent OnInterpreterExit=new UnityEvent(),OnInterpreterBreak=new UnityEvent(),OnInterpreterResume=new UnityEvent();


	public Drawing Graphics;
	public KeysControl Keys;
	public WorldCamera Eye;

	public SortedDictionary<string,ControlBase> AllControls;
	public SortedDictionary<string,GameObject> AllBodies;
	public Dictionary<(ResourceTypeEnum,string),object> AllResources;


	public LabelControl SrcLabel;
	public ImageControl SrcImage;
	public ButtonControl SrcButton;
	public SoundOneControl SrcSoundOne;
	public SoundControl SrcSound;
	public MovieControl SrcMovie;
	public NovBuilder SrcBuilder;
	public HScrollButtonControl SrcHSlider;
	public VScrollButtonControl SrcVSlider;


	public GameObject RunPanel;

	public ImageSwitch PauseComImage;
	public RectTransform ControlsRect,CanvasRect;
	public GridManager Grid;

	public GameObject WorldPanel;

	public Text PrintText;
	public string PrintString;
	public ContentSizeFitter PrintFitter;

	/// <summary>
	/// FrameTime is the wall-clock budget for each OnUpdate call. RunTime is the scheduler clock:
	/// it gains Time.deltaTime only while running, unpaused and not busy.
	/// </summary>
	public float FrameTime,RunTime;

	public WorldCamera MyCamera;


	/// <summary>
	/// Maps Unity key codes to the virtual-key bytes passed to keybd_event by SendKeyDown. Keys not
	/// listed are ignored there, and the left and right variants of Ctrl, Alt and Shift share one
	/// byte.
	/// </summary>
	private SortedList<KeyCode,byte> KeyCode_VK=new SortedList<KeyCode, byte>
	{
		{KeyCode.Return,13},
		{KeyCode.Space,32},
		{KeyCode.Backspace,8},
		{KeyCode.Tab,9},
		{KeyCode.UpArrow,38},{KeyCode.DownArrow,40},
		{KeyCode.LeftArrow,37},{KeyCode.RightArrow,39},//方向键
		{KeyCode.LeftControl,17},{KeyCode.RightControl,17},
		{KeyCode.LeftAlt,18},{KeyCode.RightAlt,18},
		{KeyCode.LeftShift,16},{KeyCode.RightShift,16},
		{KeyCode.Insert,45},{KeyCode.Delete,46},
		{KeyCode.Home,36},{KeyCode.End,35},
		{KeyCode.PageUp,33},{KeyCode.PageDown,34},
		{KeyCode.F1,112},{KeyCode.F2,113},
		{KeyCode.F3,114},{KeyCode.F4,115},
		{KeyCode.F5,116},{KeyCode.F6,117},
		{KeyCode.F7,118},{KeyCode.F8,119},
		{KeyCode.F9,120},{KeyCode.F10,121},
		{KeyCode.F11,122},{KeyCode.F12,123},//数字
		{KeyCode.Alpha1,49},{KeyCode.Alpha2,50},{KeyCode.Alpha3,51},{KeyCode.Alpha4,52},{KeyCode.Alpha5,53},
		{KeyCode.Alpha6,54},{KeyCode.Alpha7,55},{KeyCode.Alpha8,56},{KeyCode.Alpha9,57},{KeyCode.Alpha0,48},
		{KeyCode.A,65},{KeyCode.B,66},{KeyCode.C,67},{KeyCode.D,68},{KeyCode.E,69},
		{KeyCode.F,70},{KeyCode.G,71},{KeyCode.H,72},{KeyCode.I,73},{KeyCode.J,74},
		{KeyCode.K,75},{KeyCode.L,76},{KeyCode.M,77},{KeyCode.N,78},{KeyCode.O,79},
		{KeyCode.P,80},{KeyCode.Q,81},{KeyCode.R,82},{KeyCode.S,83},{KeyCode.T,84},
		{KeyCode.U,85},{KeyCode.V,86},{KeyCode.W,87},{KeyCode.X,88},{KeyCode.Y,89},{KeyCode.Z,90}
	};


	/// <summary>
	/// Called by SendKeyDown with scan code and flags zero.
	/// </summary>
	[DllImport("user32.dll")] public static extern void 
	keybd_event(byte bVk,byte bScan,int dwFlags,int dwExtraInfo);
	/// <summary>
	/// Flag bits for mouse_event. SendMouseMoveTo combines MOVE and ABSOLUTE.
	/// </summary>
	public const int MOUSEEVENTF_MOVE     = 0x0001;        //    移动鼠标 
	public const int MOUSEEVENTF_LEFTDOWN = 0x0002;        //    模拟鼠标左键按下 
	public const int MOUSEEVENTF_LEFTUP   = 0x0004;        //    模拟鼠标左键抬起 
	public const int MOUSEEVENTF_RIGHTDOWN= 0x0008;        //    模拟鼠标右键按下 
	public const int MOUSEEVENTF_RIGHTUP  = 0x0010;        //    模拟鼠标右键抬起 
	public const int MOUSEEVENTF_MIDDLEDOWN=0x0020;        //    模拟鼠标中键按下 
	public const int MOUSEEVENTF_MIDDLEUP =0x0040;        //    模拟鼠标中键抬起 
	public const int MOUSEEVENTF_ABSOLUTE  =0x8000;        //    标示是否采用绝对坐标 
	[DllImport("user32.dll")] 
	public static extern void mouse_event( 
		int dwFlags,        //    鼠标动作 
		int dx,                //    在X轴上的绝对位置或者相对移动的像素数 
		int dy,                //    在Y轴上的绝对位置或者相对移动的像素数 
		int dwData,        //    鼠标轮子移动的数量 
		int dwExtraInfo    //    与鼠标事件相关的32位的附加值 
	);



	/// <summary>
	/// Clipboard entry points used by SetText and GetText. Each open must be paired with
	/// CloseClipboard.
	/// </summary>
	[DllImport("User32", EntryPoint = "OpenClipboard")]
	internal static extern bool OpenClipboard(IntPtr hWndNewOwner);
	[DllImport("User32", EntryPoint = "CloseClipboard")]
	internal static extern bool CloseClipboard();
	[DllImport("User32", EntryPoint = "EmptyClipboard")]
	internal static extern bool EmptyClipboard();
	[DllImport("User32", EntryPoint = "IsClipboardFormatAvailable")]
	internal static extern bool IsClipboardFormatAvailable(int format);
	[DllImport("User32", EntryPoint = "GetClipboardData")]
	internal static extern IntPtr GetClipboardData(int uFormat);
	[DllImport("User32", CharSet = CharSet.Unicode, EntryPoint = "SetClipboardData")]
	internal static extern IntPtr SetClipboardData(int uFormat, IntPtr hMem);
	


	/// <summary>
	/// Looks up scene objects by name with GameObject.Find, which returns null when no active
	/// object has the name. Each name below must therefore exist and be active, or the following
	/// GetComponent or transform access throws.
	/// </summary>
	public Interpreter()
	{
		// The initial capacity only saves regrowth; globals are added later by Apply.
		myMemory=new List<IMemory>(1024);

		RunPanel=GameObject.Find("RunPanel");
		// The run panel's RectTransform is reset to zero offset and zero size delta, so its rect
		// follows its anchors. The Canvas* and MousePosition handlers read their sizes from this
		// rect.
		CanvasRect=RunPanel.transform as RectTransform;
		CanvasRect.anchoredPosition=new Vector2(0,0);
		CanvasRect.sizeDelta=new Vector2(0,0);
		RunPanel.SetActive(true);
		PauseComImage=GameObject.Find("PauseComImage").GetComponent<ImageSwitch>();
		ControlsRect=GameObject.Find("ControlsPanel").GetComponent<RectTransform>();
		PrintText=GameObject.Find("PrintText").GetComponent<Text>();
		PrintFitter=PrintText.GetComponent<ContentSizeFitter>();
		Keys=RunPanel.GetComponent<KeysControl>();
		Networks=RunPanel.GetComponent<NetControl>();
		Graphics=GameObject.Find("DrawingCamera").GetComponent<Drawing>();
		Eye=GameObject.Find("WorldView").GetComponent<WorldCamera>();
		AllControls=new SortedDictionary<string, ControlBase>();
		AllBodies=new SortedDictionary<string, GameObject>();
		AllResources=new Dictionary<(ResourceTypeEnum,string),object>();
		PrintString="";
		// With 1/120, each frame spends about 8.3 ms of wall time running instructions before
		// returning to Unity.
		FrameTime=1f/120;		
		SrcLabel=GameObject.Find("SrcLabel").GetComponent<LabelControl>();
		SrcImage=GameObject.Find("SrcImage").GetComponent<ImageControl>();
		SrcButton=GameObject.Find("SrcButton").GetComponent<ButtonControl>();
		SrcHSlider=GameObject.Find("SrcHScrollButton").GetComponent<HScrollButtonControl>();
		SrcVSlider=GameObject.Find("SrcVScrollButton").GetComponent<VScrollButtonControl>();
		SrcSound=GameObject.Find("SrcSound").GetComponent<SoundControl>();
		SrcSoundOne=GameObject.Find("SrcSoundOne").GetComponent<SoundOneControl>();
		SrcMovie=GameObject.Find("SrcMovie").GetComponent<MovieControl>();		
		SrcBuilder=GameObject.Find("WorldBase").GetComponent<NovBuilder>();
		WorldPanel=GameObject.Find("WorldPanel");
		Grid=GameObject.Find("GridBack").GetComponent<GridManager>();

		TaskIndices=new List<CallThreadInfo>();
		InterpreterMapper=new SortedList<long, InterpretHandler>();
		Program=new List<long>();
		AllEntries=new SortedDictionary<string, int>();
		TriggeredEvents=new SortedDictionary<string, int>();
		AllBreakpoints=new List<int>();
		AllDebugNames=new List<string[]>();
		LocalReferenceNames=new Stack<List<string>>();
	}



	/// <summary>
	/// Runs one time slice per frame. If RunCheck is still true on entry, the previous call left
	/// before reaching the end of the loop, for example through an exception raised outside the
	/// handler try block, and the program is stopped.
	/// </summary>
	public void OnUpdate()
	{
		if(RunCheck)
		{
			Stop();
		}
    	RunCheck=true;

    	// The budget is measured in wall-clock time, so the number of instructions per frame
    	// depends on machine speed and not on frame rate.
    	var Target=DateTime.Now+TimeSpan.FromSeconds(FrameTime);


		// RunTime is advanced before the loop, so tasks due at the previous clock value can run
		// this frame. For example, Run schedules the start task at 0; the first frame adds about
		// 0.016, and 0 < 0.016 makes it due.
		if(AmRunning&&!AmPause&&!AmBusy)
		{
			RunTime+=Time.deltaTime;
		}

		// Pause, AmBusy and Stop (through AmRunning) are checked before every instruction, so a
		// handler that sets one of them ends the slice right after it returns.
		while(DateTime.Now<Target && AmRunning && !AmPause && !AmBusy && Index<Program.Count)
		{
			// Only a task with a real position runs a handler. At -1 the loop goes straight to the
			// scheduler.
			if(Index>=0)
			{
				try
				{
					// Handlers that jump set Index to one word before their target, because the
					// increment below follows.
					InterpreterMapper[Program[Index]]();
				}
				catch(Exception e)
				{
					Debug.LogError(string.Format("Err: 行({0}) 指令{1} {2} {3}",Index,Program[Index],e.Message,e.StackTrace));
				}
			}
			// Index is -1 either because no task was active or because the handler just ended or
			// suspended the task. In both cases the earliest due task is resumed.
			if(Index==-1)
			{
				var earliest=RunTime;
				var next=-1;
				for(var i=0;i<TaskIndices.Count;i++)
				{
					// The comparison is strict, so a task whose time equals RunTime waits until
					// the clock moves on. Among equal times the first one in the list wins.
					if(TaskIndices[i].CallTime<earliest)
					{
						next=i;
						earliest=TaskIndices[i].CallTime;
					}
				}					
				if(next>-1)
				{
					// CallIndex is the word to resume after. For Delay it is the Delay opcode
					// itself; for CallSubAsync and the start task it is the entry index or -1, so
					// execution begins at CallIndex+1.
					Index=TaskIndices[next].CallIndex+1;
					myLocalMemory=TaskIndices[next].Memory;
					myLocalIndex=TaskIndices[next].MemoryIndex;
					EventName=TaskIndices[next].CallEventName;
					// The task is removed once taken. If a task suspends again, Delay adds a new
					// entry.
					TaskIndices.RemoveAt(next);

				}
			}
			else
			{
				// If the scheduler found nothing due, Index stays -1 and the loop keeps polling
				// until the time budget runs out.
				++Index;
			}
		}

		RunCheck=false;
	}

	/// <summary>
	/// Starts only when a program is loaded and nothing is running. It resets all run state, then
	/// schedules one start task at time 0 with resume index -1, so the first instruction executed
	/// is Program[0].
	/// </summary>
	public void Run()
	{
		if(Program!=null && Program.Count>0 && !AmRunning)
		{
			EventSystem.current.SetSelectedGameObject(RunPanel);
			Index=-1;			
			PauseComImage.SwitchSprite(0);
			PrintString="";
			PrintText.text=PrintString;
			Grid.Hide();
			// The grid receives the same dictionary object that is cleared next, so it tracks the
			// controls this run creates.
			Grid.ControlList=AllControls;
			StringResult="";
			myMemory.Clear();
			AllControls.Clear();
			AllBodies.Clear();
			Eye.Reset();
			TaskIndices.Clear();
			TriggeredEvents.Clear();
			Graphics.Clear();
			Keys.Reset();
			Networks.Reset();		
			RunTime=0;
			AmPause=false;
			AmRunning=true;
			TaskIndices.Add(new CallThreadInfo(0,-1,null,null,""));			
		}
	}
	/// <summary>
	/// Toggles the pause flag only while running, but notifies controls and listeners in every
	/// case, according to the flag's current value.
	/// </summary>
	public void Pause()
	{
		if(AmRunning)
		{
			AmPause=!AmPause;
		}
		if(AmPause)
		{
			foreach(var c in AllControls.Values)
			{
				c.OnProgramPause();
			}
			PauseComImage.SwitchSprite(1);
			// Listeners learn the pause after controls have been told, and before the next
			// OnUpdate checks AmPause.
			OnInterpreterBreak.Invoke();
		}
		else
		{
			foreach(var c in AllControls.Values)
			{
				c.OnProgramPlay();
			}
			PauseComImage.SwitchSprite(0);
			OnInterpreterResume.Invoke();
		}
	}
	/// <summary>
	/// Ends the run and releases everything it created: the input box, cached resources, UI
	/// controls, 3D bodies and the builder's scene. It also clears Program and AllEntries, so the
	/// file has to be loaded again before the next Run.
	/// </summary>
	public void Stop()
	{
		if(AmRunning)
		{
			AmRunning=false;
			PrintString="";
			PrintText.text=PrintString;
			if(InputBox.IsOpen)
			{
				InputBox.Close();
				// Closing the box without its callback would leave AmBusy set. Clearing it here
				// keeps a later run from starting blocked.
				AmBusy=false;
			}
			foreach(var v in AllResources)
			{
				// MP3Loader.Empty is a shared placeholder clip stored under every sound name that
				// failed to load, so it is kept for later runs. Movie entries are path strings,
				// and the cast makes them null.
				if(!ReferenceEquals(v.Value,MP3Loader.Empty))
				{
					UnityEngine.Object.Destroy(v.Value as UnityEngine.Object);
				}
			}
			AllResources.Clear();
			Program.Clear();
			AllEntries.Clear();
			foreach(var c in AllControls)
			{
				if(null!=c.Value)
				{
					UnityEngine.Object.Destroy(c.Value.gameObject);
				}
			}
			AllControls.Clear();
			foreach(var g in AllBodies)
			{
				if(null!=g.Value)
				{
					UnityEngine.Object.Destroy(g.Value);
				}
			}
			AllBodies.Clear();
			Grid.Hide();
			SrcBuilder.Clear();
			GC.Collect();
			OnInterpreterExit.Invoke();
		}
	}

	public void OnExit()
	{


	}

	/// <summary>
	/// Reads a UTF-16 file. The first line holds the word count N. Each of the next N lines
	/// contributes the number after the first ':' in its first space-separated token, so "12:345 x"
	/// adds 345. A count M follows, then M pairs of lines giving an entry name and its word index.
	/// </summary>
	internal bool OpenRpnFile(string fn,string debugfn="")
	{
		// Both tables are cleared first, so a failed load leaves them partly filled instead of
		// keeping the previous program.
		Program.Clear();
		AllEntries.Clear();
		var wordCount=0;
		try
		{
			using(var sr=new StreamReader(fn,Encoding.Unicode))
			{
				wordCount=int.Parse(sr.ReadLine());
				for(var i=0;i<wordCount;i++)
				{
					long word=long.Parse(sr.ReadLine().Split(new char[]{' '})[0].Split(new char[]{':'})[1]);
					Program.Add(word);
				}
				var entryCount=int.Parse(sr.ReadLine());
				for(var i=0;i<entryCount;i++)
				{
					var name=sr.ReadLine();
					var entry=int.Parse(sr.ReadLine());
					// A duplicate entry name throws here and turns the whole load into a false
					// result.
					AllEntries.Add(name,entry);
				}
			}
			return true;
		}
		catch(Exception)
		{
			return false;
		}

	}
	/// <summary>
	/// Binds one "code|MethodName" line to a public method of this class. Lines with fewer than two
	/// fields and unknown names are ignored. A repeated code makes SortedList.Add throw, and
	/// nothing here catches it.
	/// </summary>
	public void LoadOneInterpreter(string line)
	{
		var fields=line.Split(new char[]{'|'});
		if(fields.Length>=2)
		{
			var code=long.Parse(fields[0]);
			var methodName=fields[1];
			var method=typeof(Interpreter).GetMethod(methodName);
			if(null != method)
			{
				// Binding succeeds only for methods that match InterpretHandler, void with no
				// parameters; any other signature throws.
				var handler=Delegate.CreateDelegate(typeof(InterpretHandler), this, method) as InterpretHandler;
				InterpreterMapper.Add(code,handler);
				if(WithDebug)
				{
					Debug.Log("Load Internal Interpretor "+DragManager.AllDragData[code].Name);
				}
			}
		}
	}

	/// <summary>
	/// Same binding as LoadOneInterpreter, but the method comes from the interop object's own type
	/// and is bound to that object. It returns an empty string on success and a message otherwise.
	/// Any exception, including a repeated code or a bad number, gives the parse-failure message.
	/// </summary>
	public string LoadExternalInterpreterSet(string line,InteropBase ib)
	{
		var result=new StringBuilder();
		try
		{
			var fields=line.Split(new char[]{'|'});
			if(fields.Length>=2)
			{
				var code=long.Parse(fields[0]);
				var methodName=fields[1];
				var method=ib.GetType().GetMethod(methodName);
				if(null != method)
				{
					var handler=Delegate.CreateDelegate(typeof(InterpretHandler), ib, method) as InterpretHandler;
					InterpreterMapper.Add(code,handler);
					if(WithDebug)
					{
						Debug.Log(string.Format("Load External Interpretor ({0}){1} in {2}",code,methodName,ib.GetType()));
					}
				}
				else
				{
					result.Append("无法找到类型中指定名称的解释程序。");
				}
			}
		}
		catch
		{
			result.Append("无法加载解释程序，无法解析语句名。");
		}
		return result.ToString();
	}

	/// <summary>
	/// Indexes AllControls directly, so a name that is not registered throws. EndPlayOne checks the
	/// key first.
	/// </summary>
	public void ToDestroySoundOne(string socname)
	{
		var soc=AllControls[socname] as SoundOneControl;
		AllControls.Remove(socname);
		GameObject.Destroy(soc.gameObject);
	}
	/// <summary>
	/// An empty stack yields a new MEmpty instead of throwing. PopGoto and PopReturn rely on this:
	/// an empty return address ends the task. Pop does not respect frame bases.
	/// </summary>
	public override IMemory Pop()
	{
		if(myLocalMemory.Count==0)
		{
			return new MEmpty();
		}
		var param=myLocalMemory[myLocalMemory.Count-1];
		myLocalMemory.RemoveAt(myLocalMemory.Count-1);
		return param;
	}
	public override void Push(IMemory p)
	{
		myLocalMemory.Add(p);
	}
	/// <summary>
	/// Turns an assignment target into something Write can handle. References and group items pass
	/// through unchanged, and groups are rebuilt element by element. Any plain value becomes
	/// MEmpty, and Write ignores MEmpty, so assigning to a literal has no effect.
	/// </summary>
	public override IMemory ReadReference(IMemory target)
	{
		if(target is MReference || target is MLocalReference)
		{
			return target;
		}
		else if(target is MGroupItem)
		{				
			return target;
		}
		else if(target is MGroup)
		{
			var mgroup=target as MGroup;
			var rt=new MGroup();
			foreach(var rf in mgroup.MTL)
			{
				var f=ReadReference(rf);
				rt.MTL.Add(f);
			}
			return rt;
		}
		return new MEmpty();
	}
	/// <summary>
	/// Follows references until it reaches a non-reference value. For example, MLocalReference(2)
	/// with frame base 5 reads myLocalMemory[7], and if that slot holds an MReference the global it
	/// names is read in turn. A group comes back as a new MGroup with every element resolved.
	/// </summary>
	public override IMemory ReadValue(IMemory target)
	{
		var mreference=target as MReference;
		if(null != mreference)
		{
			return ReadValue(myMemory[mreference.Address]);
		}
		var mlocalreference=target as MLocalReference;
		if(null != mlocalreference)
		{
			return ReadValue(myLocalMemory[mlocalreference.Address+myLocalIndex.Last()]);
		}
		var mgroupitem=target as MGroupItem;
		if(null!=mgroupitem)
		{
			// The parent is resolved first, so an item of an item reads nested groups from the
			// outside in.
			return ReadValue(mgroupitem.Parent).AsGroup[mgroupitem.Index];
		}
		var mgroup=target as MGroup;
		if(mgroup!=null)
		{
			var memelist=new IMemory[mgroup.Count];
			for(var i=0;i<mgroup.Count;i++)
			{
				memelist[i]=ReadValue(mgroup[i]);
			}
			return new MGroup(memelist);
		}
		return target;
	}
	/// <summary>
	/// Stores a value through a resolved target. A global slot must already exist from Apply, while
	/// local slots are created on demand. Group items and group targets are written through
	/// recursively. Any other target is ignored.
	/// </summary>
	public override void Write(IMemory target,IMemory value)
	{
		if(target is MReference)
		{
			myMemory[(target as MReference).Address]=value;
		}
		else if(target is MLocalReference)
		{
			var realadd=(target as MLocalReference).Address+myLocalIndex.Last();
			// Pads the stack with MEmpty up to the slot. With base 4, address 3 and Count 5, slots
			// 5, 6 and 7 are added and slot 7 receives the value.
			while(realadd>=myLocalMemory.Count)
			{
				myLocalMemory.Add(new MEmpty());
			}
			myLocalMemory[realadd]=value;
		}
		else if(target is MGroupItem)
		{
			var gi=target as MGroupItem;
			var group=gi.Parent;
			// ReadValue returns a fresh group, so after the item changes, the whole group is
			// written back through its parent. This works for nested items too.
			var gr=ReadValue(group) as MGroup;
			gr[gi.Index]=value;
			Write(group,gr);
		}
		else if(target is MGroup)
		{
			var gr=target as MGroup;
			// Destructuring assignment. All right-hand values are read before any write, so a swap
			// such as (a,b)=(b,a) sees the old values. The value group needs at least as many
			// elements as the target.
			var gv=ReadValue(value).AsGroup;
			var ar=new IMemory[gr.Count];
			for(var i=0;i<gr.Count;i++)
			{
				ar[i]=ReadValue(gv[i]);
			}
			for(var i=0;i<gr.Count;i++)
			{
				var gl=ReadReference(gr[i]);
				Write(gl,ar[i]);
			}

		}
	}
	/// <summary>
	/// Moves to the next word and returns it as an inline operand, truncated to int. The handler
	/// then leaves Index on that operand.
	/// </summary>
	public int Next()
	{
		++Index;
		return (int)Program[Index];
	}
	/// <summary>
	/// Wraps the raw word in a Number64. DragExpression, DragSolver and DragExecution read it back
	/// through InternalData.
	/// </summary>
	public Number64 NextValue()
	{
		++Index;
		return new Number64(Program[Index]);
	}
	public void SkipNext()
	{
		++Index;
	}

	public override string WorkPath()
	{
		return WorkPathName;
	}
	public override void PrintDebug(string message)
	{
		if(message != null)
		{
			DragManager.MsgBox(message,"汉语言插件",MsgBoxIcon.OK);
		}
	}

	private string DebugLocalMemory()
	{
		var sb=new StringBuilder();
		for(var i=0;i<myLocalMemory.Count;i++)
		{
			sb.Append(myLocalMemory[i].ToString());
			sb.Append(",");
		}
		return sb.ToString();
	}

	/// <summary>
	/// The first operand N is followed by N words that MString.DecodeUnicode turns into a string
	/// literal, leaving Index on the last of them.
	/// </summary>
	public void StringValue()
	{
		var ns=new Number64[Next()];
		for(var i=0;i<ns.Length;i++)
		{
			ns[i]=NextValue();
		}
		var s=MString.DecodeUnicode(ns);
		Push(s);
	}

	/// <summary>
	/// Appends empty global slots. Globals are addressed from zero, so the program has to reserve
	/// them before any MReference is read.
	/// </summary>
	public void Apply()
	{
		var count=Next();
		for(var i=0;i<count;i++)
		{
			myMemory.Add(new MEmpty());
		}
	}
	/// <summary>
	/// Makes sure the current frame has at least count slots above its base. With base 3, Count 4
	/// (base plus the pushed argument) and count 2, one MEmpty is pushed to reach 5.
	/// </summary>
	public void Alloc()
	{
		var count=Next();
		var locaddr=myLocalIndex.Last();
		for(var i=myLocalMemory.Count;i<locaddr+count;i++)
		{
			Push(new MEmpty());
		}
	}
	/// <summary>
	/// Pushes an absolute return address computed from the operand's own position. At operand index
	/// 10 with Addr 5, 15 is pushed; a later PopGoto sets Index to 15, and execution continues at
	/// 16.
	/// </summary>
	public void PushPos()
	{
		var Addr=Next();
		Push(new Number64(Index+Addr));
	}
	/// <summary>
	/// Returns from a sub. It drops count words from the top of the stack (the frame's argument and
	/// locals), removes the frame base, and then treats the next popped item as the return address.
	/// </summary>
	public void PopGoto()
	{
			var count=Next();
			for(var i=0;i<count;i++)
			{
				if(myLocalMemory.Count>0)
				{
					myLocalMemory.RemoveAt(myLocalMemory.Count-1);
				}
			}
			myLocalIndex.RemoveAt(myLocalIndex.Count-1);


		var tp=Pop();
		// An empty return address means the stack held nothing below the frame. This is the case
		// for a task started by Run or CallSubAsync, whose stacks start without a caller, so the
		// task and its event end.
		if(tp is MEmpty)
		{
			TriggeredEvents.Remove(EventName);
			Index=-1;
		}
		else
		{
			var gotp=tp.AsNumber;
			Index=(int)gotp.InternalData;
		}

		if(LocalReferenceNames.Count>0) LocalReferenceNames.Pop();

	}
	/// <summary>
	/// Returns from a function. The result is resolved before the frame is dropped, because it may
	/// be a local reference into slots that are about to be removed.
	/// </summary>
	public void PopReturn()
	{
		var count=Next();
		var target=Pop();
		var value=ReadValue(target);
		for(var i=0;i<count;i++)
		{
			if(myLocalMemory.Count>0)
			{
				myLocalMemory.RemoveAt(myLocalMemory.Count-1);
			}
		}
		myLocalIndex.RemoveAt(myLocalIndex.Count-1);
		var rp=Pop();
		var tp=rp.AsNumber;
		if(rp is MEmpty)
		{
			TriggeredEvents.Remove(EventName);
			Index=-1;
		}
		else
		{
			Index=(int)tp.InternalData;
		}
		// The result is pushed after the return address is popped, so the caller finds it on top
		// of its own stack.
		Push(value);

		if(LocalReferenceNames.Count>0) LocalReferenceNames.Pop();

	}
	public void Value()
	{
		Push(NextValue());
	}
	public void LocalReference()
	{
		var mid=Next();
		Push(new MLocalReference(mid));
	}
	public void Reference()
	{
		var mid=Next();
		Push(new MReference(mid));
	}
	public void Resolve()
	{
		var target=Pop();
		var value=ReadValue(target);
		Push(value);
	}
	/// <summary>
	/// The target is pushed last and popped first. Write receives a resolved target and a fully
	/// read value.
	/// </summary>
	public void Let()
	{
		var target=Pop();
		var value=Pop();
		var tar=ReadReference(target);
		var val=ReadValue(value);
		Write(tar,val);
	}
	/// <summary>
	/// Addr is relative to the operand word. With If at 20 and operand 6 at 21, a false condition
	/// sets Index to 27, and execution continues at 28.
	/// </summary>
	public void If()
	{
		var Addr=Next();
		var condition=ReadValue(Pop());
		if(!condition.AsBoolean)
		{
			Index+=Addr;
		}
	}
	public void Goto()
	{
		var Addr=Next();
		Index+=Addr;
	}
	/// <summary>
	/// An absolute jump: with Addr 40 the loop increment resumes execution at 42.
	/// </summary>
	public void GotoStopboard()
	{
		var Addr=Next();
		Index=Addr+1;
	}
	/// <summary>
	/// Consumes its one operand so the operand is not executed as an opcode.
	/// </summary>
	public void Stopboard()
	{
		SkipNext();
	}
	/// <summary>
	/// Sub and Function do nothing when executed; their opcodes only advance Index by one.
	/// </summary>
	public void Sub()
	{
		
	}
	public void Function()
	{
		
	}
	/// <summary>
	/// Replaces the global name list with a copy of the debug names at the inline id.
	/// </summary>
	public void DragExpression()
	{
		var refId=(int)NextValue().InternalData;		
		if(null != ReferenceNames)
		{
			ReferenceNames.Clear();
		}
		ReferenceNames=AllDebugNames[refId].ToList();
	}
	public void DragSolver()
	{
		var refId=(int)NextValue().InternalData;		
		LocalReferenceNames.Push(AllDebugNames[refId].ToList());
	}

	/// <summary>
	/// Records the source line. In debug mode it pauses when single-stepping or when the line is a
	/// breakpoint. The current handler finishes, and the loop stops before the next instruction.
	/// </summary>
	public void DragExecution()
	{
		LineIndex=(int)NextValue().InternalData;
		if(AmDebug)
		{
			if( AmOnestep || AllBreakpoints.Contains(LineIndex))
			{
				Pause();
			}
		}
	}

	/// <summary>
	/// Pops the argument expression and then the entry name, opens a frame at the current stack
	/// height, and pushes the resolved argument as its first slot. Index is set to the entry word,
	/// so the loop continues just after it.
	/// </summary>
	public void CallSub()
	{
		var pointer=Pop();
		var name=Pop();
		var val=ReadValue(pointer);
		myLocalIndex.Add(myLocalMemory.Count);
		Push(val);
		var nm=ReadValue(name).AsString.ToLower();
		if(AllEntries.ContainsKey(nm))
		{
			Index=AllEntries[nm];
		}
		else
		{
			// For an unknown name, the argument and frame are undone, and one more word is popped:
			// the word left below the name, so the call leaves no trace on the stack.
			Pop();
			myLocalIndex.RemoveAt(myLocalIndex.Count-1);
			Pop();
		}
	}
	/// <summary>
	/// Starts the entry as a separate task. Its stack holds only the resolved argument, with frame
	/// base 0. The task is due at the current RunTime, and the strict comparison in OnUpdate means
	/// it runs in a later frame at the earliest. Unknown names are ignored.
	/// </summary>
	public void CallSubAsync()
	{
		var pointer=Pop();
		var name=Pop();
		var val=ReadValue(pointer);
		var nm=ReadValue(name).AsString.ToLower();
		if(AllEntries.ContainsKey(nm))
		{
			TaskIndices.Add(new CallThreadInfo(RunTime,AllEntries[nm],
			new List<IMemory>(){val}
			,new List<int>(){0},""));
		}
	}
	/// <summary>
	/// Same as CallSub, except that an unknown name leaves an MEmpty result on the stack, so the
	/// caller's expression still finds a value.
	/// </summary>
	public void CallFunction()
	{
		var pointer=Pop();
		var name=Pop();
		var val=ReadValue(pointer);
		myLocalIndex.Add(myLocalMemory.Count);
		Push(val);
		var nm=ReadValue(name).AsString.ToLower();
		if(AllEntries.ContainsKey(nm))
		{
			Index=AllEntries[nm];
		}
		else
		{
			Pop();
			myLocalIndex.RemoveAt(myLocalIndex.Count-1);
			Pop();
			Push(new MEmpty());
		}
	}
	/// <summary>
	/// Appends to the console text, then trims from the front until its laid-out height fits within
	/// the controls panel height minus 20. Without a newline, a tenth of the text goes each round,
	/// at least one character: 25 characters lose 2.
	/// </summary>
	public void Print()
	{
		var par=Pop();
		var mes=ReadValue(par).AsString;
		PrintString+=mes;
		PrintText.text=PrintString;
		PrintFitter.SetLayoutHorizontal();
		PrintFitter.SetLayoutVertical();
		while(PrintString.Length>0&&PrintText.rectTransform.sizeDelta.y>ControlsRect.rect.height-20)
		{
			var i=PrintString.IndexOf('\n');
			if(i==-1)
			{
				var j=Math.Max(1,PrintString.Length / 10);
				PrintString=PrintString.Substring(j);
			}
			else
			{
				PrintString=PrintString.Substring(i+1);
			}
			// Cutting off the start can leave closing rich-text tags whose opening tags are gone.
			// They are stripped (8 and 7 characters long) so the remaining markup stays balanced
			// at the start.
			while(true)
			{
				if(PrintString.StartsWith("</color>"))
				{
					PrintString=PrintString.Substring(8);
				}
				else if(PrintString.StartsWith("</size>"))
				{
					PrintString=PrintString.Substring(7);
				}
				else
				{
					break;
				}
			}
			PrintText.text=PrintString;
			PrintFitter.SetLayoutHorizontal();
			PrintFitter.SetLayoutVertical();
		}
	}
	/// <summary>
	/// Same trimming as Print, with a newline appended to the message.
	/// </summary>
	public void PrintLine()
	{
		var par=Pop();
		var mes=ReadValue(par).AsString+"\n";
		PrintString+=mes;
		PrintText.text=PrintString;
		PrintFitter.SetLayoutHorizontal();
		PrintFitter.SetLayoutVertical();
		while(PrintString.Length>0&&PrintText.rectTransform.sizeDelta.y>ControlsRect.rect.height-20)
		{
			var i=PrintString.IndexOf('\n');
			if(i==-1)
			{
				var j=Math.Max(1,PrintString.Length / 10);
				PrintString=PrintString.Substring(j);
			}
			else
			{
				PrintString=PrintString.Substring(i+1);
			}
			while(true)
			{
				if(PrintString.StartsWith("</color>"))
				{
					PrintString=PrintString.Substring(8);
				}
				else if(PrintString.StartsWith("</size>"))
				{
					PrintString=PrintString.Substring(7);
				}
				else
				{
					break;
				}
			}
			PrintText.text=PrintString;
			PrintFitter.SetLayoutHorizontal();
			PrintFitter.SetLayoutVertical();
		}
	}
	public void Cls()
	{
		PrintString="";
		PrintText.text=PrintString;
		PrintFitter.SetLayoutHorizontal();
		PrintFitter.SetLayoutVertical();
	}
	/// <summary>
	/// Pops the target and then the prompt. The callback writes the reply to the target as it was
	/// popped, without ReadReference, and clears AmBusy so the loop can go on.
	/// </summary>
	public void Input()
	{
		var target=Pop();
		var prm=Pop();
		var prms=ReadValue(prm).AsString;
		InputBox.ShowInput(prms,r=>
		{
			Write(target,r);
			AmBusy=false;
		});

	}

	/// <summary>
	/// Ends only the current task. Other scheduled tasks still run.
	/// </summary>
	public void End()
	{
		TriggeredEvents.Remove(EventName);
		Index=-1;
	}

	/// <summary>
	/// Stores the string for the host and ends the whole program, which also clears Program.
	/// </summary>
	public void Jump()
	{
		var prm=Pop();
		var gt=ReadValue(prm).AsString;
		StringResult=gt;
		TriggeredEvents.Remove(EventName);
		Index=-1;
		Stop();
	}
	/// <summary>
	/// Suspends the task with its stack and frames. At RunTime 3.2 with a delay of 0.5, it is due
	/// at 3.7 and resumes at the word after Delay once RunTime passes 3.7. Paused time does not
	/// count.
	/// </summary>
	public void Delay()
	{
		var prm=Pop();
		var mds=ReadValue(prm).AsNumber;
		TaskIndices.Add(new CallThreadInfo(RunTime+(float)mds,Index,myLocalMemory,myLocalIndex,EventName));
		Index=-1;
	}
	/// <summary>
	/// These opcodes do nothing when executed.
	/// </summary>
	public void Param()
	{ }
	public void Setup()
	{}
	public void Subs()
	{ }
	public void Rem()
	{ }

	/// <summary>
	/// Binary operators pop the right operand first: for a-b, b was pushed last and becomes par2.
	/// </summary>
	public void Add()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(n1+n2);
	}
	public void Minus()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(n1-n2);
	}
	public void Multiply()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(n1*n2);
	}
	public void Devide()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(n1/n2);
	}
	public void DevideInt()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(Number64.DevideInt(n1,n2));
	}
	public void Modulus()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(n1 % n2);
	}
	public void Negate()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(-n);
	}
	public void Square()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(n*n);
	}
	public void SquareRoot()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Sqrt(n));
	}
	public void Power()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(Number64.Pow(n1,n2));
	}
	public void Log()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(Number64.Log(n1,n2));
	}
	public void Floor()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Floor(n));
	}
	public void Ceiling()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Ceiling(n));
	}
	public void Round()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Round(n));
	}
	public void Random()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Rnd(n));
	}
	public void RandomInt()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.RndInt(n));
	}
	public void Absolute()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Abs(n));
	}
	public void Sine()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Sin(n));
	}
	public void Cosine()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Cos(n));
	}
	public void Tangent()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.Tan(n));
	}
	public void ArcSine()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.ASin(n));
	}	
	public void ArcCosine()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push(Number64.ACos(n));
	}
	public void ArcTangent2()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(Number64.ATan2(n1,n2));
	}


	/// <summary>
	/// Comparisons push One or Zero, the truth values that If reads through AsBoolean.
	/// </summary>
	public void Equal()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push((n1==n2)?Number64.One:Number64.Zero);
	}
	public void Less()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push((n1<n2)?Number64.One:Number64.Zero);
	}
	public void Greater()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push((n1>n2)?Number64.One:Number64.Zero);
	}
	public void LessEqual()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push((n1<=n2)?Number64.One:Number64.Zero);
	}
	public void GreaterEqual()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push((n1>=n2)?Number64.One:Number64.Zero);
	}
	public void NotEqual()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push((n1!=n2)?Number64.One:Number64.Zero);
	}


	/// <summary>
	/// Both operands are already evaluated on the stack, so And and Or never short-circuit. Any
	/// non-zero number counts as true.
	/// </summary>
	public void And()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push((n1!=0 && n2!=0)?Number64.One:Number64.Zero);
	}
	public void Or()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push((n1!=0 || n2!=0)?Number64.One:Number64.Zero);
	}
	public void Not()
	{
		var par=Pop();
		var n=ReadValue(par).AsNumber;
		Push((n==0)?Number64.One:Number64.Zero);
	}
	public void Xor()
	{
		var par2=Pop();
		var par1=Pop();
		var n1=ReadValue(par1).AsNumber;
		var n2=ReadValue(par2).AsNumber;
		Push(((n1!=0 ^ n2!=0))?Number64.One:Number64.Zero);
	}


	//N表，集合相关功能
	public void Group()
	{
		// Pops count items in reverse so the group keeps push order: with x, y, z pushed and count
		// 3, the group is [x,y,z]. Items stay unresolved, so a group of references can be a
		// destructuring target.
		var count=Next();
		var gm=new IMemory[count];
		for(var i=gm.Length-1;i>=0;i--)
		{
			gm[i]=Pop();
		}
		var gr=new MGroup(gm);
		Push(gr);
	}

	/// <summary>
	/// Keeps the group expression unresolved, so the item can be read or written through its
	/// parent.
	/// </summary>
	public void GroupItem()
	{
		var prm=Pop();
		var gro=Pop();
		var idx=(int)ReadValue(prm).AsNumber;
		Push(new MGroupItem(gro,idx));
	}
	/// <summary>
	/// ReadValue returns a fresh group, so a change made to it is lost unless it is written back.
	/// That is done here whenever the operand was not a literal group.
	/// </summary>
	private void CheckGroup(IMemory a,MGroup g)
	{
		if(!(a is MGroup))
		{
			var item=ReadReference(a);
			Write(item,g);
		}
	}
	public void GroupAdd()
	{
		var prm=Pop();
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		var val=ReadValue(prm);
		gr.MTL.Add(val);
		CheckGroup(gro,gr);
	}
	/// <summary>
	/// A negative index counts from the end: with 4 items, -1 removes index 3 and -4 removes index
	/// 0. Indexes out of range change nothing.
	/// </summary>
	public void GroupRemoveAt()
	{
		var prm=Pop();
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		var idx=(int)(ReadValue(prm).AsNumber);
		if(idx>=0 && idx<gr.Count)
		{
			gr.MTL.RemoveAt(idx);
		}
		else if(idx<0 && idx>=-gr.Count)
		{
			gr.MTL.RemoveAt(gr.Count+idx);
		}
		CheckGroup(gro,gr);
	}
	public void GroupAddRange()
	{
		var prm=Pop();
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		var ngr=ReadValue(prm).AsGroup.MTL.Select(i=>ReadValue(i));
		gr.MTL.AddRange(ngr);
		CheckGroup(gro,gr);
	}
	/// <summary>
	/// Valid positions run from 0 to Count. A negative index counts back from past the end: with 4
	/// items, -1 inserts at 4 (append) and -5 at 0.
	/// </summary>
	public void GroupInsert()
	{
		var prm2=Pop();
		var prm1=Pop();
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		var idx=(int)(ReadValue(prm1).AsNumber);
		var val=ReadValue(prm2);
		if(idx>=0 && idx<=gr.Count)
		{
			gr.MTL.Insert(idx,val);
		}
		else if(idx<0 && idx>=-gr.Count-1)
		{
			gr.MTL.Insert(gr.Count+1+idx,val);
		}
		CheckGroup(gro,gr);
	}
	/// <summary>
	/// Only non-negative positions from 0 to Count are accepted. Each inserted item goes one step
	/// further along, so the range keeps its order.
	/// </summary>
	public void GroupInsertRange()
	{
		var prm2=Pop();
		var prm1=Pop();
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		var idx=(int)(ReadValue(prm1).AsNumber);
		var ngr=ReadValue(prm2).AsGroup;
		if(idx>=0 && idx<=gr.Count)
		{
			for(var i=0;i<ngr.Count;i++)
			{
				gr.MTL.Insert(idx+i,ngr[i]);
			}
		}
		CheckGroup(gro,gr);
	}
	/// <summary>
	/// Removes up to cnt items starting at idx and stops early at the end of the group: with 5
	/// items, index 3 and count 10 remove 2.
	/// </summary>
	public void GroupRemoveRange()
	{
		var prm2=Pop();
		var prm1=Pop();
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		var idx=(int)(ReadValue(prm1).AsNumber);
		var cnt=ReadValue(prm2).AsNumber;
		if(idx>=0 && idx<=gr.Count)
		{
			for(var i=0;i<cnt;i++)
			{
				if(idx>=gr.MTL.Count)
				{
					break;
				}
				gr.MTL.RemoveAt(idx);
			}
		}
		CheckGroup(gro,gr);
	}
	public void GroupCount()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		Push((Number64)gr.Count);
	}
	public void GroupClear()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		gr.MTL.Clear();
		CheckGroup(gro,gr);
	}


	/// <summary>
	/// An empty group gives 0 instead of the exception from LINQ Min or Max.
	/// </summary>
	public void Min()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		var min=gr.MTL.Count > 0 ? gr.MTL.Select(m=>ReadValue(m).AsNumber).Min() : Number64.Zero;
		Push(min);
	}
	public void Max()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		var max=gr.MTL.Count > 0 ? gr.MTL.Select(m=>ReadValue(m).AsNumber).Max() : Number64.Zero;
		Push(max);
	}
	public void Clamp()
	{
		var p3=Pop();
		var p2=Pop();
		var p1=Pop();
		var val=ReadValue(p1).AsNumber;
		var min=ReadValue(p2).AsNumber;
		var max=ReadValue(p3).AsNumber;
		var cal=Number64.Clamp(val,min,max);
		Push(cal);
	}
	public void Sum()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		Number64 calc;
		if(gr.Count>0)
		{
			// The sum is taken in decimal and converted back to Number64.
			calc=(Number64)(gr.MTL.Select(m=>ReadValue(m).AsNumber).Select(m=>(decimal)m).Sum());
		}
		else
		{
			calc=0;
		}
		Push(calc);
	}
	public void Average()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		Number64 calc;
		if(gr.Count>0)
		{
			calc=(Number64)(gr.MTL.Select(m=>ReadValue(m).AsNumber).Select(m=>(decimal)m).Average());
		}
		else
		{
			calc=0;
		}
		Push(calc);
	}
	/// <summary>
	/// The sorts order the resolved copy and push it. The source variable is not written back and
	/// keeps its order.
	/// </summary>
	public void SortUp()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		if(gr.Count>0)
		{
			gr.MTL.Sort((a,b)=>ReadValue(a).AsNumber.CompareTo(ReadValue(b).AsNumber));
		}
		Push(gr);
	}
	public void SortDown()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		if(gr.Count>0)
		{
			gr.MTL.Sort((a,b)=>ReadValue(b).AsNumber.CompareTo(ReadValue(a).AsNumber));
		}
		Push(gr);
	}
	public void SortAlphaUp()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		if(gr.Count>0)
		{
			gr.MTL.Sort((a,b)=>string.Compare(ReadValue(a).AsString,ReadValue(b).AsString));
		}
		Push(gr);
	}
	public void SortAlphaDown()
	{
		var gro=Pop();
		var gr=ReadValue(gro).AsGroup;
		if(gr.Count>0)
		{
			gr.MTL.Sort((a,b)=>string.Compare(ReadValue(b).AsString,ReadValue(a).AsString));
		}
		Push(gr);
	}
	/// <summary>
	/// The start is floored, and items are added while i is below the count: start 2.7 with count
	/// 2.5 gives [2,3,4].
	/// </summary>
	public void Range()
	{
		var prm2=Pop();
		var prm1=Pop();
		var v1=Number64.Floor(ReadValue(prm1).AsNumber);
		var v2=ReadValue(prm2).AsNumber;
		var gr=new MGroup();
		for(var i=0;i<v2;i++)
		{
			gr.MTL.Add(v1+i);
		}
		Push(gr);
	}
	/// <summary>
	/// The same resolved value is added count times.
	/// </summary>
	public void Repeat()
	{
		var prm2=Pop();
		var prm1=Pop();
		var v1=ReadValue(prm1);
		var v2=ReadValue(prm2).AsNumber;
		var gr=new MGroup();
		for(var i=0;i<v2;i++)
		{
			gr.MTL.Add(v1);
		}
		Push(gr);
	}
	/// <summary>
	/// Orders by a fresh random key per item and pushes the result. The source group is not written
	/// back.
	/// </summary>
	public void Shuffle()
	{
		var prm=Pop();
		var gr=ReadValue(prm).AsGroup;
		if(gr.Count>0)
		{
			gr.MTL=gr.MTL.OrderBy(m=>UnityEngine.Random.value).ToList();
		}
		Push(gr);
	}



	//S表，字符和字符串相关功能
	public void Val()
	{
		var prm=Pop();
		var s=ReadValue(prm).AsString;
		var n=Number64.Parse(s);
		Push(n);
	}
	public void Str()
	{
		var prm=Pop();
		var n=ReadValue(prm).AsNumber;
		var s=new MString(n.ToString());
		Push(s);
	}
	public void NGroupParse()
	{
		var prm=Pop();
		var s=ReadValue(prm).AsString;
		// Splits on ASCII comma and space and on their full-width forms, and also on the
		// ideographic enumeration comma. Empty pieces are dropped, so "1,,2" gives [1,2].
		var k=s.Split(new char[]{',','，',' ','、','　'},StringSplitOptions.RemoveEmptyEntries);
		var gr=new MGroup();
		for(var i=0;i<k.Length;i++)
		{
			gr.MTL.Add(Number64.Parse(k[i]));
		}
		Push(gr);
	}

	public void StrAdd()
	{
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var s2=ReadValue(prm2).AsString;
		Push(new MString(s1+s2));
	}
	public void StrLen()
	{
		var prm=Pop();
		var s1=ReadValue(prm).AsString;
		Push((Number64)s1.Length);
	}
	public void StrEqual()
	{
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var s2=ReadValue(prm2).AsString;
		Push((s1==s2)?Number64.One:Number64.Zero);
	}
	public void StrNotEqual()
	{
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var s2=ReadValue(prm2).AsString;
		Push((s1!=s2)?Number64.One:Number64.Zero);
	}

	/// <summary>
	/// The count is clamped to the string length: "hello" with 3 gives "hel", with 9 gives "hello",
	/// with -2 gives "".
	/// </summary>
	public void StrLeft()
	{
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var n1=(int)ReadValue(prm2).AsNumber;
		if(n1>s1.Length)
		{n1=s1.Length;}
		else if(n1<0)
		{n1=0;}
		Push(new MString(s1.Substring(0,n1)));
	}
	public void StrRight()
	{
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var n1=(int)ReadValue(prm2).AsNumber;
		if(n1>s1.Length)
		{n1=s1.Length;}
		else if(n1<0)
		{n1=0;}
		Push(new MString(s1.Substring(s1.Length-n1,n1)));
	}
	/// <summary>
	/// A start outside the string gives "". A length running past the end is cut: "hello", 1, 10
	/// gives "ello".
	/// </summary>
	public void StrSub()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var n1=(int)ReadValue(prm2).AsNumber;
		var n2=(int)ReadValue(prm3).AsNumber;
		if(n1<0 || n1>=s1.Length)
		{
			Push(new MString(""));
			return;
		}

		if(n1+n2>=s1.Length)
		{
			n2=s1.Length-n1;
		}
		
		Push(new MString(s1.Substring(n1,n2)));
	}

	/// <summary>
	/// The number is reduced modulo 65536 to one UTF-16 unit and decoded. Trimming '\0' makes code
	/// 0 an empty string: 65 gives "A".
	/// </summary>
	public void StrChar()
	{
		var prm1=Pop();
		var n1=ReadValue(prm1).AsNumber;
		var code=(ushort)(int)(n1%65536);
		var bytes=BitConverter.GetBytes(code);
		var text=Encoding.Unicode.GetString(bytes).Trim('\0');
		Push(new MString(text));
	}

	/// <summary>
	/// Pushes the first UTF-16 unit of the string. An empty string makes Substring throw; OnUpdate
	/// catches and logs it, and nothing is pushed.
	/// </summary>
	public void StrAsc()
	{
		var prm=Pop();
		var s=ReadValue(prm).AsString;
		var first=s.Substring(0,1);
		var bytes=Encoding.Unicode.GetBytes(first);
		var code=BitConverter.ToUInt16(bytes,0);
		Push((Number64)(int)code);
	}

	public void ToLower()
	{
		var prm=Pop();
		var s=ReadValue(prm).AsString.ToLower();
		Push(new MString(s));
	}

	public void ToUpper()
	{
		var prm=Pop();
		var s=ReadValue(prm).AsString.ToUpper();
		Push(new MString(s));
	}

	public void StrContains()
	{
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var s2=ReadValue(prm2).AsString;
		Push(s1.Contains(s2)?Number64.One:Number64.Zero);
	}
	public void StrFind()
	{
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var s2=ReadValue(prm2).AsString;
		Push((Number64)s1.IndexOf(s2));
	}
	public void StrFindLast()
	{
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var s2=ReadValue(prm2).AsString;
		Push((Number64)s1.LastIndexOf(s2));
	}
	public void StrReplace()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		var s2=ReadValue(prm2).AsString;
		var s3=ReadValue(prm3).AsString;
		Push(new MString(s1.Replace(s2,s3)));
	}
	/// <summary>
	/// Empty pieces are kept: "a,,b" split by "," gives ["a","","b"].
	/// </summary>
	public void StrSplit()
	{
		var prm2=Pop();
		var prm1=Pop();		
		var s1=ReadValue(prm1).AsString;
        var s2=ReadValue(prm2).AsString;
		var gr=new MGroup(s1.Split(new string[]{s2},StringSplitOptions.None).Select(r=>new MString(r)));
		Push(gr);
	}

	/// <summary>
	/// All returns true for an empty string, so these character-class tests push One for "".
	/// </summary>
	public void IsUpper()
	{
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;		
		Push(s1.All(c=>char.IsUpper(c))?Number64.One:Number64.Zero);
	}
	public void IsLower()
	{
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		Push(s1.All(c=>char.IsLower(c))?Number64.One:Number64.Zero);
	}
	public void IsDigit()
	{
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		Push(s1.All(c=>char.IsDigit(c))?Number64.One:Number64.Zero);
	}
	public void IsAlpha()
	{
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		Push(s1.All(c=>char.IsLetter(c))?Number64.One:Number64.Zero);
	}
	public void IsChinese()
	{
		var prm1=Pop();
		var s1=ReadValue(prm1).AsString;
		Push(s1.All(c=>c>=0x4E00 && c<0x9FBB)?Number64.One:Number64.Zero);
	}

	/// <summary>
	/// Joins the resolved items with no separator.
	/// </summary>
	public void StrJoin()
	{
		var prm=Pop();
		var gr=ReadValue(prm).AsGroup;
		var ss=gr.MTL.Select(m=>ReadValue(m).AsString);
		Push(new MString(string.Concat(ss)));
	}


	//F表，文件相关功能
	public void ReadFile()
	{
		var prm=Pop();
		var n=ReadValue(prm).AsString;
		string[] lines=null;
		try
		{
			if(File.Exists(WorkPath()+"\\"+n))
			{
				lines=File.ReadAllLines(WorkPath()+"\\"+n,Encoding.UTF8);
			}
			else if(File.Exists(n))
			{
				lines=File.ReadAllLines(n,Encoding.UTF8);
			}
		}
		catch(Exception)
		{}
		if(lines!=null)
		{
			var ls=new MGroup(lines.Select(new Func<string, IMemory>(line=>new MString(
				line.Replace("\\\\","ÿ").Replace("\\","\n").Replace("ÿ","\\")))));
			Push(ls);
		}
		else
		{
			Push(new MGroup());
		}
	}
	/// <summary>
	/// Pops the group of lines first and then the file name. Rooted names are used as they are;
	/// other names go under the work path. A failure shows a message box instead of stopping the
	/// program.
	/// </summary>
	public void WriteFile()
	{
		var prm2=Pop();
		var prm1=Pop();
		var gr=ReadValue(prm1).AsGroup;
		var n=ReadValue(prm2).AsString;
		var sb=new StringBuilder();
		foreach(var ln in gr.MTL)
		{
			// Backslashes are doubled before newlines become single backslashes. The reverse order
			// would double the new ones too, and ReadFile could not restore the text.
			sb.AppendLine(ReadValue(ln).AsString.Replace("\\","\\\\").Replace("\n","\\"));
		}
		try
		{
			if(Path.IsPathRooted(n))
			{
				File.WriteAllText(n,sb.ToString(),Encoding.UTF8);
			}
			else
			{
				File.WriteAllText(WorkPath()+"\\"+n,sb.ToString(),Encoding.UTF8);
			}
		}
		catch(Exception)
		{
			DragManager.MsgBox("无法写入"+n+"文件。","汉语言图形化编程工具",MsgBoxIcon.OK);
		}
	}

	/// <summary>
	/// Items are kept unresolved, like Group, and V2X/V2Y can address them as group items.
	/// </summary>
	public void Tuple2()
	{
		var y=Pop();
		var x=Pop();
		var g=new MGroup(new IMemory[]{x,y});
		Push(g);
	}
	/// <summary>
	/// Pushes an item reference instead of a number, so the component can be read or assigned.
	/// </summary>
	public void V2X()
	{
		var gr=Pop();
		Push(new MGroupItem(gr,0));
	}
	public void V2Y()
	{
		var gr=Pop();
		Push(new MGroupItem(gr,1));
	}
	public void V2Equal()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsGroup.AsV2;
		var r=(Number64)(v1==v2?1:0);
		Push(r);
	}
	public void V2NotEqual()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsGroup.AsV2;
		var r=(Number64)(v1==v2?0:1);
		Push(r);
	}
	public void V2Add()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsGroup.AsV2;
		var r=v1+v2;
		Push(r);
	}
	public void V2Minus()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsGroup.AsV2;
		var r=v1-v2;
		Push(r);
	}
	public void V2MultiplyN()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsNumber;
		var r=v1*v2;
		Push(r);
	}
	public void V2DevideN()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsNumber;
		var r=v1/v2;
		Push(r);
	}
	public void V2Negate()
	{
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;		
		var r=-v1;
		Push(r);
	}
	public void V2Length()
	{
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var r=v1.Length();		
		Push(r);
	}
	public void V2Normalize()
	{
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;		
		var r=v1.Normalize();
		Push(r);
	}
	public void V2Cross()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsGroup.AsV2;
		var r=Vector2N64.Cross(v1,v2);
		Push(r);
	}
	public void V2Dot()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsGroup.AsV2;
		var r=Vector2N64.Dot(v1,v2);
		Push(r);
	}
	public void V2Complex()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsGroup.AsV2;
		var r=v1*v2;
		Push(r);
	}
	/// <summary>
	/// Multiplies by the unit vector (cos a, sin a) with the same Vector2N64 product that V2Complex
	/// uses.
	/// </summary>
	public void V2Rotate()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV2;
		var v2=ReadValue(g2).AsNumber;
		var o=new Vector2N64(Number64.Cos(v2),Number64.Sin(v2));
		var r=v1*o;
		Push(r);
	}
	/// <summary>
	/// Missing components become zero and extra ones are ignored: "3" gives [3,0].
	/// </summary>
	public void V2Parse()
	{
		var prm=Pop();
		var s=ReadValue(prm).AsString;
		var k=s.Split(new char[]{',','，',' ','、','　'},StringSplitOptions.RemoveEmptyEntries);
		var gr=new MGroup();
		for(var i=0;i<2;i++)
		{
			if(k.Length>i)
			{
				gr.MTL.Add(Number64.Parse(k[i]));
			}
			else
			{
				gr.MTL.Add(Number64.Zero);
			}
		}
		Push(gr);
	}


	public void Tuple3()
	{
		var z=Pop();
		var y=Pop();
		var x=Pop();
		var g=new MGroup(new IMemory[]{x,y,z});
		Push(g);
	}
	public void V3X()
	{
		var gr=Pop();
		Push(new MGroupItem(gr,0));
	}
	public void V3Y()
	{
		var gr=Pop();
		Push(new MGroupItem(gr,1));
	}
	public void V3Z()
	{
		var gr=Pop();
		Push(new MGroupItem(gr,2));
	}
	public void V3Equal()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var v2=ReadValue(g2).AsGroup.AsV3;
		var r=(Number64)(v1==v2?1:0);
		Push(r);
	}
	public void V3NotEqual()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var v2=ReadValue(g2).AsGroup.AsV3;
		var r=(Number64)(v1==v2?0:1);
		Push(r);
	}
	public void V3Add()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var v2=ReadValue(g2).AsGroup.AsV3;
		var r=v1+v2;
		Push(r);
	}
	public void V3Minus()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var v2=ReadValue(g2).AsGroup.AsV3;
		var r=v1-v2;
		Push(r);
	}
	public void V3MultiplyN()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var v2=ReadValue(g2).AsNumber;
		var r=v1*v2;
		Push(r);
	}
	public void V3DevideN()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var v2=ReadValue(g2).AsNumber;
		var r=v1/v2;
		Push(r);
	}
	public void V3Negate()
	{
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;		
		var r=-v1;
		Push(r);
	}
	public void V3Length()
	{
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var r=v1.Length();		
		Push(r);
	}
	public void V3Normalize()
	{
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;		
		var r=v1.Normalize();
		Push(r);
	}
	public void V3Cross()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var v2=ReadValue(g2).AsGroup.AsV3;
		var r=Vector3N64.Cross(v1,v2);
		Push(r);
	}
	public void V3Dot()
	{
		var g2=Pop();
		var g1=Pop();
		var v1=ReadValue(g1).AsGroup.AsV3;
		var v2=ReadValue(g2).AsGroup.AsV3;
		var r=Vector3N64.Dot(v1,v2);
		Push(r);
	}

	/// <summary>
	/// Pops the vector, the axis and the angle, and applies the rotation matrix built from the axis
	/// and angle to the vector.
	/// </summary>
	public void V3RotateAxis()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var v1=ReadValue(prm1).AsGroup.AsV3;
		var v2=ReadValue(prm2).AsGroup.AsV3;
		var v3=ReadValue(prm3).AsNumber;
		var mat=MatrixN64.RotationAxis(v2,v3);
		var r=v1*mat;
		Push(r);
	}

	/// <summary>
	/// Same rules as V2Parse, with three components.
	/// </summary>
	public void V3Parse()
	{
		var prm=Pop();
		var s=ReadValue(prm).AsString;
		var k=s.Split(new char[]{',','，',' ','、','　'},StringSplitOptions.RemoveEmptyEntries);
		var gr=new MGroup();
		for(var i=0;i<3;i++)
		{
			if(k.Length>i)
			{
				gr.MTL.Add(Number64.Parse(k[i]));
			}
			else
			{
				gr.MTL.Add(Number64.Zero);
			}
		}
		Push(gr);
	}

	//E辅助工具功能
	private GameObject LoadBody(string filename)
	{
		try
		{
			var prjfilename=PrivatePath +"\\"+filename;
			if(File.Exists(prjfilename))
			{
				return SrcBuilder.CreateModel(prjfilename);
			}
			else
			{
				var synfilename=SharedPath +"\\"+filename;
				if(File.Exists(synfilename))
				{
					return SrcBuilder.CreateModel(synfilename);
				}
				else
				{
					if(File.Exists(filename))
					{
						return SrcBuilder.CreateModel(filename);
					}
				}
			}
		}
		catch{}
		return SrcBuilder.CreateEmptyModel();
	}
	
	/// <summary>
	/// Pops the name, the model file and the position. A name already in AllBodies is left as it
	/// is, so body names stay unique, and the GameObject takes that name.
	/// </summary>
	public void CreateBody()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var f=ReadValue(prm2).AsString;
		var p=ReadValue(prm3).AsGroup.AsV3;
		if(!AllBodies.ContainsKey(n))
		{
			var body=LoadBody(f);
			
			if(null!=body)
			{
				body.name=n;
				AllBodies.Add(n,body);
				body.transform.localPosition=p;				
			}
		}
	}

	/// <summary>
	/// Like the other body handlers, this does nothing when the name is unknown or its object has
	/// been destroyed.
	/// </summary>
	public void SetBodyPosition()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsGroup.AsV3;

		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{				
				body.transform.localPosition=p;				
			}
		}
	}
	/// <summary>
	/// Sets absolute Euler angles (0,y,0), which resets any X or Z rotation. BodyRotateY rotates
	/// relative to the current orientation instead.
	/// </summary>
	public void SetBodyRotationY()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsNumber;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{				
				body.transform.localEulerAngles=new Vector3(0,(float)p,0);
			}
		}
	}

	public void SetBodyScaleA()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsNumber;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{				
				body.transform.localScale=new Vector3((float)p,(float)p,(float)p);
			}
		}
	}

	public void SetBodyScaleV3()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsGroup.AsV3;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{				
				body.transform.localScale=p;
			}
		}
	}

	public void BodyMove()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsGroup.AsV3;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{				
				body.transform.Translate(p);
			}
		}
	}
	public void BodyRotateY()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsNumber;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{
				body.transform.Rotate(new Vector3(0,(float)p));
			}
		}
	}
	/// <summary>
	/// Multiplies the current scale, while SetBodyScaleA replaces it.
	/// </summary>
	public void BodyScaleA()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsNumber;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{
				body.transform.localScale*=(float)p;
			}
		}
	}

	public void BodyRotate()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsGroup.AsV3;
		var a=ReadValue(prm3).AsNumber;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{
				body.transform.Rotate(p,(float)a);
			}
		}
	}

	public void BodyScaleV3()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var p=ReadValue(prm2).AsGroup.AsV3;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{
				var o=body.transform.localScale;
				body.transform.localScale=new Vector3((float)(o.x*p.X),(float)(o.y*p.Y),(float)(o.z*p.Z));
			}
		}
	}

	/// <summary>
	/// Returns the world position, while SetBodyPosition writes localPosition. The two differ for
	/// attached bodies. An unknown name gives (0,0,0).
	/// </summary>
	public void GetBodyPosition()
	{
		var prm=Pop();
		var n=ReadValue(prm).AsString;
		var p=new Vector3N64(0,0,0);
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{				
				p=(Vector3N64)body.transform.position;
			}
		}		
		Push(p);
	}

	/// <summary>
	/// Converts a local direction of the body into world space.
	/// </summary>
	public void GetBodyAxis()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var i=ReadValue(prm2).AsGroup.AsV3;
		var p=new Vector3N64(0,0,0);
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{				
				p=(Vector3N64)body.transform.TransformDirection(i);
			}
		}	
		Push(p);
	}

	/// <summary>
	/// Parents the first body under the second. The Transform.parent setter keeps the world
	/// position, so the body does not jump.
	/// </summary>
	public void BodyAttach()
	{
		var prm2=Pop();
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		var n2=ReadValue(prm2).AsString;

		if(AllBodies.ContainsKey(n) && AllBodies.ContainsKey(n2))
		{
			var body=AllBodies[n];
			var body2=AllBodies[n2];
			if(null!=body && null!=body2)
			{				
				body.transform.parent=body2.transform;
			}
		}
	}

	/// <summary>
	/// Puts the body back under the builder's scenario root.
	/// </summary>
	public void BodyDetach()
	{
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;
		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{				
				body.transform.parent=SrcBuilder.Scenario;
			}
		}
	}

	public void DeleteBody()
	{
		var prm1=Pop();
		var n=ReadValue(prm1).AsString;

		if(AllBodies.ContainsKey(n))
		{
			var body=AllBodies[n];
			if(null!=body)
			{
				AllBodies.Remove(n);
				GameObject.Destroy(body);
			}
		}
	}

	//W世界物体功能
	public void SetCamera1P()
	{
		var prm2=Pop();
		var prm1=Pop();
		var p1=ReadValue(prm1).AsGroup.AsV3;
		var p2=ReadValue(prm2).AsGroup.AsV3;
		Eye.SetFirstPerson(p1,p2,Vector3.up);
	}
	public void SetCamera3P()
	{
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var p1=ReadValue(prm1).AsGroup.AsV3;
		var p2=ReadValue(prm2).AsNumber;
		var p3=ReadValue(prm3).AsNumber;
		var p4=ReadValue(prm4).AsNumber;
		Eye.SetThirdPerson(p1,(float)p2,(float)p3,(float)p4);
	}
	/// <summary>
	/// Each Allow* handler passes its number as a float setting to the camera.
	/// </summary>
	public void AllowCameraPan()
	{
		var prm1=Pop();
		var p1=(float)ReadValue(prm1).AsNumber;
		Eye.AllowPan=p1;
	}
	public void AllowCameraRotate()
	{
		var prm1=Pop();
		var p1=(float)ReadValue(prm1).AsNumber;
		Eye.AllowRotate=p1;
	}

	public void AllowCameraZoom()
	{
		var prm1=Pop();
		var p1=(float)ReadValue(prm1).AsNumber;
		Eye.AllowZoom=p1;
	}
	public void AllowCameraWalk()
	{
		var prm1=Pop();
		var p1=(float)ReadValue(prm1).AsNumber;
		Eye.AllowWalk=p1;
	}
	public void AllowCameraFly()
	{
		var prm1=Pop();
		var p1=(float)ReadValue(prm1).AsNumber;
		Eye.AllowFly=p1;
	}
	public void AllowCameraHead()
	{
		var prm1=Pop();
		var p1=(float)ReadValue(prm1).AsNumber;
		Eye.AllowHead=p1;
	}
	public void GetCameraPosition()
	{
		var p=(Vector3N64)Eye.Position;
		Push(p);
	}
	public void GetCameraAxis()
	{
		var prm1=Pop();
		var p1=ReadValue(prm1).AsGroup.AsV3;
		var p=(Vector3N64)Eye.GetDirection(p1);
		Push(p);
	}
	/// <summary>
	/// Program coordinates have y pointing down from the top edge. Unity screen points have y up,
	/// so y is flipped against the camera rect height: with height 600, y 100 becomes 500.
	/// </summary>
	public void CameraScreenToDirecion()
	{
		var prm1=Pop();
		var p1=ReadValue(prm1).AsGroup.AsV2;
		var p=new Vector3((float)p1.X,(float)(Eye.thisEdge.rect.height-p1.Y),0);
		var rt=Eye.thisCamera.ScreenPointToRay(p);
		var p2=(Vector3N64)rt.direction;
		Push(p2);
	}
	/// <summary>
	/// The inverse flip of CameraScreenToDirecion.
	/// </summary>
	public void CameraPositionToScreen()
	{
		var prm1=Pop();
		var p1=ReadValue(prm1).AsGroup.AsV3;
		Vector2N64 p2;
		var p3=Eye.thisCamera.WorldToScreenPoint(p1);
		p2=new Vector2N64(p3.x,Eye.thisEdge.rect.height-p3.y);
		Push(p2);
	}
	public void GetCameraTarget()
	{
		var p=(Vector3N64)Eye.Target;
		Push(p);
	}
	public void GetCameraView()
	{
		var p=new Vector3N64(Eye.Theta,Eye.Phi,Eye.Rho);
		Push(p);
	}

	//P绘图功能
	public void Palette()
	{
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var r=ReadValue(prm1).AsNumber;
		var g=ReadValue(prm2).AsNumber;
		var b=ReadValue(prm3).AsNumber;
		var a=ReadValue(prm4).AsNumber;
		Push(new MColor(r,g,b,a));
	}
	public void StringColor()
	{
		var prm2=Pop();
		var prm1=Pop();
		var c=MColor.FromMemory(ReadValue(prm1));
		var s=ReadValue(prm2).AsString;
		// Wraps the text in a rich-text colour tag that holds the colour's number as eight hex
		// digits.
		var ss="<color=#"+((int)(c.AsNumber)).ToString("X8")+">"+s+"</color>";
		Push(new MString(ss));
	}
	public void StringSize()
	{
		var prm2=Pop();
		var prm1=Pop();
		var c=ReadValue(prm1).AsNumber;
		// A size of zero or less becomes 20, then the size is clamped to 5–200: 300 gives 200, -1
		// gives 20.
		if(c<=0)
		{
			c=20;
		}
		c=Number64.Clamp(c,5,200);
		var s=ReadValue(prm2).AsString;
		var ss=string.Format("<size={0}>{1}</size>",c,s);
		Push(new MString(ss));
	}

	public void ShowGrid()
	{
		Grid.Show();
	}
	public void HideGrid()
	{
		Grid.Hide();
	}

	public void CanvasSize()
	{
		var panel=RunPanel.transform as RectTransform;
		Vector2N64 s=panel.rect.size;
		Push(s);
	}

	public void CanvasHalf()
	{
		var panel=RunPanel.transform as RectTransform;
		Vector2N64 s=panel.rect.size/2;
		Push(s);
	}
	public void CanvasWidth()
	{
		var panel=RunPanel.transform as RectTransform;
		Number64 s=panel.rect.width;
		Push(s);
	}
	public void CanvasHeight()
	{
		var panel=RunPanel.transform as RectTransform;
		Number64 s=panel.rect.height;
		Push(s);
	}

	public void CanvasHalfWidth()
	{
		var panel=RunPanel.transform as RectTransform;
		Number64 s=panel.rect.width/2;
		Push(s);
	}
	public void CanvasHalfHeight()
	{
		var panel=RunPanel.transform as RectTransform;
		Number64 s=panel.rect.height/2;
		Push(s);
	}

	/// <summary>
	/// Treats the argument as a percentage of the panel width: width 800 and 25 give 200.
	/// </summary>
	public void CanvasWidthRate()
	{
		var prm1=Pop();
		var num=ReadValue(prm1).AsNumber;
		var panel=RunPanel.transform as RectTransform;
		Number64 s=panel.rect.width/100 * num;
		Push(s);
	}
	public void CanvasHeightRate()
	{
		var prm1=Pop();
		var num=ReadValue(prm1).AsNumber;
		var panel=RunPanel.transform as RectTransform;
		Number64 s=panel.rect.height/100 * num;
		Push(s);
	}
	public void CanvasRate()
	{
		var prm2=Pop();
		var prm1=Pop();
		var num1=ReadValue(prm1).AsNumber;
		var num2=ReadValue(prm2).AsNumber;
		var size=(RunPanel.transform as RectTransform).rect;
		Vector2N64 s=new Vector2N64(size.width/100 * num1,size.height/100 * num2);
		Push(s);
	}


	/// <summary>
	/// Pops in reverse of the argument order: name, position, size, background colour, alignment
	/// number and text. Names already in AllControls are ignored, so each control name stays
	/// unique.
	/// </summary>
	public void CreateLabel()
	{
		var prm6=Pop();
		var prm5=Pop();
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var text=ReadValue(prm6).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		var size=ReadValue(prm3).AsGroup.AsV2;
		var background=MColor.FromMemory(ReadValue(prm4));
		// The number is cast straight to Unity's TextAnchor.
		var align=(long)ReadValue(prm5).AsNumber;
		if(!AllControls.ContainsKey(name))
		{
			var label=UnityEngine.Object.Instantiate(SrcLabel,ControlsRect);
			label.thisRect=label.transform as RectTransform;
			label.name=name;
			label.Position=pos;
			label.Size=size;
			label.Text=text;
			label.Color=background;
			label.Align=(TextAnchor)align;
			AllControls.Add(name,label);
		}
	}
	public void CreateButton()
	{
		var prm5=Pop();
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		var size=ReadValue(prm3).AsGroup.AsV2;
		var text=ReadValue(prm4).AsString;
		var file=ReadValue(prm5).AsString;
		if(!AllControls.ContainsKey(name))
		{
			var button=UnityEngine.Object.Instantiate(SrcButton,ControlsRect);
			button.thisRect=button.transform as RectTransform;
			button.name=name;
			button.Position=pos;
			button.Size=size;
			button.Text=text;
			button.Picture=LoadTexture(file);
			AllControls.Add(name,button);
		}
	}
	public void CreateHScroll()
	{
		var prm5=Pop();
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		var size=ReadValue(prm3).AsGroup.AsV2;
		var grips=ReadValue(prm4).AsGroup.AsV2;
		var file=ReadValue(prm5).AsString;
		if(!AllControls.ContainsKey(name))
		{
			var slider=UnityEngine.Object.Instantiate(SrcHSlider,ControlsRect);
			slider.thisRect=slider.transform as RectTransform;
			slider.name=name;
			slider.Position=pos;
			slider.Size=size;
			slider.SetHandleSize(grips);
			slider.Picture=LoadTexture(file);
			AllControls.Add(name,slider);
		}
	}
	public void CreateVScroll()
	{
		var prm5=Pop();
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		var size=ReadValue(prm3).AsGroup.AsV2;
		var grips=ReadValue(prm4).AsGroup.AsV2;
		var file=ReadValue(prm5).AsString;
		if(!AllControls.ContainsKey(name))
		{
			var slider=UnityEngine.Object.Instantiate(SrcVSlider,ControlsRect);
			slider.thisRect=slider.transform as RectTransform;
			slider.name=name;
			slider.Position=pos;
			slider.Size=size;
			slider.SetHandleSize(grips);
			slider.Picture=LoadTexture(file);
			AllControls.Add(name,slider);
		}
	}
	/// <summary>
	/// Caches textures by file name without its directory, so two paths ending in the same name
	/// share one entry. Missing or unreadable files leave a 2x2 blank texture, which is cached too.
	/// With update set, the file is read again and the cached texture is destroyed and replaced.
	/// </summary>
	private Texture2D LoadTexture(string filename,bool update=false)
	{
		var shortfilename=Path.GetFileName(filename);
		if(!update && AllResources.ContainsKey((ResourceTypeEnum.Picture,shortfilename)))
		{
			return AllResources[(ResourceTypeEnum.Picture,shortfilename)] as Texture2D;
		}		
		var texture=new Texture2D(2,2,TextureFormat.ARGB32,false);
		try
		{
			var prjfilename=PrivatePath +"\\"+filename;
			if(File.Exists(prjfilename))
			{
				var bytes=File.ReadAllBytes(prjfilename);
				texture.LoadImage(bytes);
			}
			else
			{
				var synfilename=SharedPath +"\\"+filename;
				if(File.Exists(synfilename))
				{
					var bytes=File.ReadAllBytes(synfilename);
					texture.LoadImage(bytes);					
				}
				else
				{
					if(File.Exists(filename))
					{
						var bytes=File.ReadAllBytes(filename);
						texture.LoadImage(bytes);					
					}
				}
			}
		}
		catch{}
		if(!AllResources.ContainsKey((ResourceTypeEnum.Picture,shortfilename)))
		{
			AllResources.Add((ResourceTypeEnum.Picture,shortfilename),texture);
		}
		else if(update)
		{
			UnityEngine.Object.Destroy(AllResources[(ResourceTypeEnum.Picture,shortfilename)] as Texture2D);
			AllResources[(ResourceTypeEnum.Picture,shortfilename)]=texture;
		}
		return texture;
	}
	public void CreateImage()
	{
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		var size=ReadValue(prm3).AsGroup.AsV2;
		var file=ReadValue(prm4).AsString;
		if(!AllControls.ContainsKey(name))
		{
			var image=UnityEngine.Object.Instantiate(SrcImage,ControlsRect);
			image.thisRect=image.transform as RectTransform;
			image.name=name;
			image.Position=pos;
			image.Size=size;
			image.Picture=LoadTexture(file);
			AllControls.Add(name,image);
		}
	}

	public void DeleteControl()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			AllControls.Remove(name);
			UnityEngine.Object.Destroy(control.gameObject);
		}
	}

	/// <summary>
	/// Pivot (0,0) means the upper-left corner here: SetControlPivot2 maps UpperLeft to (0,0) and
	/// LowerLeft to (0,1).
	/// </summary>
	public void SetControlLeftTopPivot()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.Pivot=new Vector2(0f,0f);
		}
	}
	public void SetControlCenterPivot()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.Pivot=new Vector2(0.5f,0.5f);
		}
	}
	public void SetControlPivot2()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
        // Unknown anchor numbers fall to the default case, the centre.
        TextAnchor cp=(TextAnchor)(int)ReadValue(prm2).AsNumber;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			Vector2 newp;
			switch(cp)
			{
				case TextAnchor.UpperLeft:
					newp=new Vector2(0,0);
					break;
				case TextAnchor.UpperCenter:
					newp=new Vector2(0.5f,0);
					break;
				case TextAnchor.UpperRight:
					newp=new Vector2(1,0);
					break;
				case TextAnchor.MiddleLeft:
					newp=new Vector2(0,0.5f);
					break;
				case TextAnchor.MiddleCenter:
					newp=new Vector2(0.5f,0.5f);
					break;
				case TextAnchor.MiddleRight:
					newp=new Vector2(1,0.5f);
					break;
				case TextAnchor.LowerLeft:
					newp=new Vector2(0,1);
					break;
				case TextAnchor.LowerCenter:
					newp=new Vector2(0.5f,1);
					break;
				case TextAnchor.LowerRight:
					newp=new Vector2(1,1);
					break;
				default:
					newp=new Vector2(0.5f,0.5f);
					break;
			}
			control.Pivot=newp;
		}
	}
	public void SetControlPivot()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
        Vector2N64 cp=ReadValue(prm2).AsGroup.AsV2;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.PivotAbs=cp;
		}
	}
	/// <summary>
	/// Shifts the pivot by an offset in pixels, converted to a fraction of the size, and moves the
	/// position by the same pixels. With size (200,100) and offset (50,0), the pivot gains 0.25 in
	/// x and the position 50.
	/// </summary>
	public void MoveControlPivot()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
        Vector2N64 cp=ReadValue(prm2).AsGroup.AsV2;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.Pivot+=cp/control.Size;
			control.Position+=cp;
		}
	}
	public void SetControlPosition()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.Position=pos;
		}
	}

	public void SetControlRotation()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var angle=ReadValue(prm2).AsNumber;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.Rotation=(float)angle;
		}
	}

	public void SetControlSize()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var size=ReadValue(prm2).AsGroup.AsV2;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.Size=size;
		}
	}
	public void ControlShow()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.Visible=true;
		}
	}
	public void ControlHide()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.Visible=false;
		}
	}
	public void ControlBringToFront()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.BringToFront();
		}
	}
	public void ControlTakeToBack()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			control.TakeToBack();
		}
	}
	public void GetControlPosition()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			Push((Vector2N64)control.Position);
		}
		else
		{
			Push(Vector2N64.Zero);
		}
	}
	public void GetControlRotation()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			Push((Number64)(double)control.Rotation);
		}
		else
		{
			Push(Number64.Zero);
		}
	}
	public void GetControlSize()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var control=AllControls[name];
			Push((Vector2N64)control.Size);
		}
		else
		{
			Push(Vector2N64.Zero);
		}
	}
	public void SetLabelText()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var text=ReadValue(prm2).AsString;
		if(AllControls.ContainsKey(name))
		{
			var lb=AllControls[name];
			if(null!=lb)
			{
				lb.Text=text;
			}
		}
	}
	public void SetImagePicture()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var picture=ReadValue(prm2).AsString;
		if(AllControls.ContainsKey(name))
		{
			var img=AllControls[name];
			if(null!=img)
			{
				img.Picture=LoadTexture(picture);
			}
		}
	}
		public void UpdateImagePicture()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var picture=ReadValue(prm2).AsString;
		if(AllControls.ContainsKey(name))
		{
			var img=AllControls[name];
			if(null!=img)
			{
				img.Picture=LoadTexture(picture,true);
			}
		}
	}
	public void MoveControl()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		if(AllControls.ContainsKey(name))
		{
			var ctrl=AllControls[name];
			if(null!=ctrl)
			{
				ctrl.Position+=pos;
			}
		}
	}
	public void RotateControl()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var angle=ReadValue(prm2).AsNumber;
		if(AllControls.ContainsKey(name))
		{
			var ctrl=AllControls[name];
			if(null!=ctrl)
			{
				ctrl.Rotation+=(float)angle;
			}
		}
	}
	/// <summary>
	/// Multiplies both dimensions: a size of (120,40) with scale 0.5 becomes (60,20).
	/// </summary>
	public void ScaleControl()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var scale=ReadValue(prm2).AsNumber;
		if(AllControls.ContainsKey(name))
		{
			var ctrl=AllControls[name];
			if(null!=ctrl)
			{
				ctrl.Size=new Vector2((float)(ctrl.Size.x*scale),(float)(ctrl.Size.y*scale));
			}
		}
	}
	/// <summary>
	/// Only image controls take a colour; other control types with that name are left unchanged.
	/// </summary>
	public void SetImageColor()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var color=(Color)MColor.FromMemory(ReadValue(prm2));
		if(AllControls.ContainsKey(name))
		{
			var img=AllControls[name] as ImageControl;
			if(null!=img)
			{
				img.Color=color;
			}
		}
	}

	public void SetControlValue()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var val=ReadValue(prm2).AsNumber;
		if(AllControls.ContainsKey(name))
		{
			var ctrl=AllControls[name];
			if(null!=ctrl)
			{
				ctrl.Value=val;
			}
		}
	}

	public void GetControlValue()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var val=AllControls[name].Value;
			Push(val);
		}
		else
		{
			Push(Number64.Zero);
		}
	}

	/// <summary>
	/// Event handler names are lowercased, the same way CallSub lowercases the names it looks up in
	/// AllEntries.
	/// </summary>
	public void HandleMouseDown()
	{
	var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			AllControls[name].SetMouseDownEvent(subname);
		}
	}

	public void HandleMouseUp()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			AllControls[name].SetMouseUpEvent(subname);
		}
	}

	public void HandleMouseEnter()
	{
	var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			AllControls[name].SetMouseEnterEvent(subname);
		}
	}
	public void HandleMouseExit()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			AllControls[name].SetMouseExitEvent(subname);
		}
	}

	/// <summary>
	/// Only scroll controls have a scroll event; names of other controls are ignored.
	/// </summary>
	public void HandleScroll()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			if(AllControls[name] is VScrollButtonControl cvsb)
			{
				cvsb.SetScrollEvent(subname);
			}
			else if(AllControls[name] is HScrollButtonControl chsb)
			{
				chsb.SetScrollEvent(subname);
			}
		}
	}

	public void HandleKeyDown()
	{
		var prm2=Pop();
		var prm1=Pop();
		var key=(KeyCode)(int)ReadValue(prm1).AsNumber;
		var subname=ReadValue(prm2).AsString.ToLower();
		Keys.SetKeyDownEvent(key,subname);
	}
	public void HandleKeyUp()
	{
		var prm2=Pop();
		var prm1=Pop();
		var key=(KeyCode)(int)ReadValue(prm1).AsNumber;
		var subname=ReadValue(prm2).AsString.ToLower();
		Keys.SetKeyUpEvent(key,subname);
	}

	public void CancelMouseDown()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			AllControls[name].RemoveMouseDownEvent(subname);
		}
	}

	public void CancelMouseUp()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			AllControls[name].RemoveMouseUpEvent(subname);
		}
	}

	public void CancelMouseEnter()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			AllControls[name].RemoveMouseEnterEvent(subname);
		}
	}
	public void CancelMouseExit()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(AllControls.ContainsKey(name))
		{
			AllControls[name].RemoveMouseExitEvent(subname);
		}
	}

	/// <summary>
	/// Removes the handler name from the key's list directly; keys without a list are skipped.
	/// </summary>
	public void CancelKeyDown()
	{
		var prm2=Pop();
		var prm1=Pop();
		var key=(KeyCode)(int)ReadValue(prm1).AsNumber;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(Keys.KeyDownEvents.ContainsKey(key)) Keys.KeyDownEvents[key].Remove(subname);
	}
	public void CancelKeyUp()
	{
		var prm2=Pop();
		var prm1=Pop();
		var key=(KeyCode)(int)ReadValue(prm1).AsNumber;
		var subname=ReadValue(prm2).AsString.ToLower();
		if(Keys.KeyUpEvents.ContainsKey(key)) Keys.KeyUpEvents[key].Remove(subname);
	}

	/// <summary>
	/// Unity mouse buttons 0, 1 and 2 are the left, right and middle buttons.
	/// </summary>
	public void MouseLeftUnderPress()
	{
		var n=(Number64)(UnityEngine.Input.GetMouseButton(0)?1:0);
		Push(n);
	}
	public void MouseRightUnderPress()
	{
		var n=(Number64)(UnityEngine.Input.GetMouseButton(1)?1:0);
		Push(n);
	}
	public void MouseMiddleUnderPress()
	{
		var n=(Number64)(UnityEngine.Input.GetMouseButton(2)?1:0);
		Push(n);
	}
	public void KeyUnderPress()
	{
		var prm1=Pop();
		var key=(KeyCode)(int)ReadValue(prm1).AsNumber;
		var n=(Number64)(UnityEngine.Input.GetKey(key)?1:0);
		Push(n);
	}
	/// <summary>
	/// Tests the raw screen mouse position against the control's rectangle; unknown names give
	/// Zero.
	/// </summary>
	public void MouseHoverOn()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var n=(Number64)(RectTransformUtility.RectangleContainsScreenPoint(AllControls[name].thisRect,UnityEngine.Input.mousePosition)?1:0);
			Push(n);
		}
		else
		{
			Push(Number64.Zero);
		}
	}
	/// <summary>
	/// Flips y against the run panel height so that the origin is at the top: with height 600, a
	/// mouse y of 450 gives 150.
	/// </summary>
	public void MousePosition()
	{
		var pos=(Vector2)UnityEngine.Input.mousePosition;
		var size=(RunPanel.transform as RectTransform).rect;
		pos=new Vector2(pos.x,size.size.y-pos.y);
		Vector2N64 r=pos;
		Push(r);
	}
	/// <summary>
	/// Pops the point, the diameter value and the colour, and passes them to the drawing camera.
	/// </summary>
	public void DrawPoint()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var p=(Vector2)ReadValue(prm1).AsGroup.AsV2;
		var d=(float)ReadValue(prm2).AsNumber;
		var c=(Color)(MColor.FromMemory(ReadValue(prm3)));
		Graphics.DrawGizmo(new PointInfo{P=p,D=d,C=c});
	}
	public void DrawLine()
	{
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var p1=(Vector2)ReadValue(prm1).AsGroup.AsV2;
		var p2=(Vector2)ReadValue(prm2).AsGroup.AsV2;
		// Line widths are clamped to 0.1–100 in every shape handler below.
		var w=(float)Number64.Clamp(ReadValue(prm3).AsNumber,0.1f,100);
		var c=(Color)(MColor.FromMemory(ReadValue(prm4)));
		Graphics.DrawGizmo(new LineInfo{P1=p1,P2=p2,W=w,C=c});
	}
	public void DrawArrow()
	{
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var p1=(Vector2)ReadValue(prm1).AsGroup.AsV2;
		var p2=(Vector2)ReadValue(prm2).AsGroup.AsV2;
		var w=(float)Number64.Clamp(ReadValue(prm3).AsNumber,0.1f,100);
		var c=(Color)(MColor.FromMemory(ReadValue(prm4)));
		// The arrow head length and width are four times the line width: width 2 gives an 8-pixel
		// head.
		Graphics.DrawGizmo(new ArrowInfo{P1=p1,P2=p2,W=w,C=c,TL=w*4,TW=w*4});
	}
	public void DrawCircle()
	{
		var prm5=Pop();
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var o=(Vector2)ReadValue(prm1).AsGroup.AsV2;
		// Radius is clamped to 0–1000 and the segment count to 3–360.
		var r=(float)Number64.Clamp(ReadValue(prm2).AsNumber,0,1000);
		var s=(int)Number64.Clamp(ReadValue(prm3).AsNumber,3,360);
		var w=(float)Number64.Clamp(ReadValue(prm4).AsNumber,0.1f,100);
		var c=(Color)(MColor.FromMemory(ReadValue(prm5)));
		Graphics.DrawGizmo(new CircleInfo{O=o,R=r,S=s,W=w,C=c});
	}
	public void DrawRectangle()
	{
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var p1=(Vector2)ReadValue(prm1).AsGroup.AsV2;
		var p2=(Vector2)ReadValue(prm2).AsGroup.AsV2;
		var w=(float)Number64.Clamp(ReadValue(prm3).AsNumber,0.1f,100);
		var c=(Color)(MColor.FromMemory(ReadValue(prm4)));
		// Unity's Rect(position, size) treats the second point as width and height, not as the
		// opposite corner.
		Graphics.DrawGizmo(new RectangleInfo{R=new Rect(p1,p2),W=w,C=c});
	}
	public void DrawPolygon()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		// Each item of the group is read as a two-component point. The items are used as stored
		// and are not resolved first.
		var ps=ReadValue(prm1).AsGroup.MTL.Select(m=>(Vector2)m.AsGroup.AsV2).ToArray();
		var w=(float)Number64.Clamp(ReadValue(prm2).AsNumber,0.1f,100);
		var c=(Color)(MColor.FromMemory(ReadValue(prm3)));
		Graphics.DrawGizmo(new PolygonInfo{Ps=ps,W=w,C=c});
	}
	public void DrawLines()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var ps=ReadValue(prm1).AsGroup.MTL.Select(m=>(Vector2)m.AsGroup.AsV2).ToArray();
		var w=(float)Number64.Clamp(ReadValue(prm2).AsNumber,0.1f,100);
		var c=(Color)(MColor.FromMemory(ReadValue(prm3)));
		Graphics.DrawGizmo(new LinesInfo{Ps=ps,W=w,C=c});
	}

	public void DrawClear()
	{
		Graphics.Clear();
	}
	public void DrawUndo()
	{
		var prm1=Pop();
		var a=(int)ReadValue(prm1).AsNumber;
		Graphics.UnDo(a);
	}
	//M媒体处理功能
	private AudioClip LoadSound(string filename)
	{
		var shortfilename=Path.GetFileName(filename);
		if(AllResources.ContainsKey((ResourceTypeEnum.Sound,shortfilename)))
		{
			return AllResources[(ResourceTypeEnum.Sound,shortfilename)] as AudioClip;
		}		
		AudioClip clip=null;
		var loaded=false;
		try
		{
			var prjfilename=PrivatePath +"\\"+filename;
			if(File.Exists(prjfilename))
			{
				clip=Path.GetExtension(prjfilename).ToLower()==".wav"?MP3Loader.FromWavFile(prjfilename):MP3Loader.FromMp3File(prjfilename);
				loaded=true;
			}
			else
			{
				var synfilename=SharedPath +"\\"+filename;
				if(File.Exists(synfilename))
				{
					clip=Path.GetExtension(synfilename).ToLower()==".wav"?MP3Loader.FromWavFile(synfilename):MP3Loader.FromMp3File(synfilename);
					loaded=true;
				}
				else
				{
					if(File.Exists(filename))
					{
						clip=Path.GetExtension(filename).ToLower()==".wav"?MP3Loader.FromWavFile(filename):MP3Loader.FromMp3File(filename);
						loaded=true;
					}
				}
			}
		}
		catch{}
		// When nothing could be read, the shared empty clip is stored under this name, so later
		// requests for the same name return it at once for the rest of the run.
		if(!loaded && null==clip)
		{
			clip=MP3Loader.Empty;
		}
		if(!AllResources.ContainsKey((ResourceTypeEnum.Sound,shortfilename)))
		{
			AllResources.Add((ResourceTypeEnum.Sound,shortfilename),clip);
		}
		return clip;
	}
	/// <summary>
	/// Creates a one-shot player registered under its own Name. Volume is clamped to 0–100 and
	/// scaled to 0–1: 80 plays at 0.8. When the player calls CallToDestroy, EndPlayOne removes and
	/// destroys it.
	/// </summary>
	public void PlaySoundOne()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var vol=Number64.Clamp(ReadValue(prm2).AsNumber,0,100);
		var clip=LoadSound(name);
		var soc=GameObject.Instantiate(SrcSoundOne);
		soc.Play(clip,(float)vol/100);
		AllControls.Add(soc.Name,soc);
		soc.CallToDestroy=EndPlayOne;
	}

	private void EndPlayOne(string name)
	{
		if(AllControls.ContainsKey(name))
		{
			var soc=AllControls[name] as SoundOneControl;
			AllControls.Remove(name);
			UnityEngine.Object.Destroy(soc.gameObject);
		}
	}
	/// <summary>
	/// Here the volume is passed on unscaled (0–100), unlike PlaySoundOne. The player starts at
	/// once and is registered under the given name.
	/// </summary>
	public void CreateSoundPlayer()
	{
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var file=ReadValue(prm2).AsString;
		var vol=Number64.Clamp(ReadValue(prm3).AsNumber,0,100);
		var loop=ReadValue(prm4).AsBoolean;
		if(!AllControls.ContainsKey(name))
		{
			var sound=UnityEngine.Object.Instantiate(SrcSound);
			sound.thisRect=sound.transform as RectTransform;
			sound.name=name;
			sound.Content=LoadSound(file);
			sound.Volume=(float)vol;
			sound.IsLoop=loop;
			sound.Play();
			AllControls.Add(name,sound);
		}
	}
	public void SetSoundPlayerVolume()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var vol=Number64.Clamp(ReadValue(prm2).AsNumber,0,100);
		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				sound.Volume=(float)vol;
			}
		}
	}
	public void SetSoundPlayerLoop()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var loop=ReadValue(prm2).AsBoolean;
		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				sound.IsLoop=loop;
			}
		}
	}
	public void SetSoundPlayerTime()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var time=(float)ReadValue(prm2).AsNumber;

		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				sound.Value=time;
			}
		}
	}
	public void SetSoundPlayerSound()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var file=ReadValue(prm2).AsString;		

		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				sound.Content=LoadSound(file);
			}
		}
	}
	public void GetSoundPlayerVolume()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var va=Number64.Zero;
		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				va=sound.Volume;
			}
		}
		Push(va);
	}
	public void GetSoundPlayerLoop()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var va=false;
		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				va=sound.IsLoop;
			}
		}
		Push(va?Number64.One:Number64.Zero);
	}
	public void GetSoundPlayerTime()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var va=Number64.Zero;
		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				va=sound.Value;
			}
		}
		Push(va);
	}
	public void GetSoundPlayerLength()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var va=Number64.Zero;
		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				va=sound.Length;
			}
		}
		Push(va);
	}	
	public void SoundPlayerPlay()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				sound.Play();
			}
		}
	}
	/// <summary>
	/// Stops by pausing, so SoundPlayerPlay continues from the same time.
	/// </summary>
	public void SoundPlayerStop()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var sound=AllControls[name] as SoundControl;
			if(null!=sound)
			{
				sound.Pause();
			}
		}
	}
	/// <summary>
	/// Resolves a movie name to a path with the same search order and cache as LoadSound. A name
	/// that is not found caches and returns "".
	/// </summary>
	private string LoadMovieUrl(string filename)
	{
		var shortfilename=Path.GetFileName(filename);
		if(AllResources.ContainsKey((ResourceTypeEnum.Movie,shortfilename)))
		{
			return AllResources[(ResourceTypeEnum.Movie,shortfilename)] as string;
		}		
		var url="";
		try
		{
			var prjfilename=PrivatePath +"\\"+filename;
			if(File.Exists(prjfilename))
			{
				url=prjfilename;
			}
			else
			{
				var synfilename=SharedPath +"\\"+filename;
				if(File.Exists(synfilename))
				{
					url=synfilename;
				}
				else
				{
					if(File.Exists(filename))
					{
						url=filename;
					}
				}
			}
		}
		catch{}
		if(!AllResources.ContainsKey((ResourceTypeEnum.Movie,shortfilename)))
		{
			AllResources.Add((ResourceTypeEnum.Movie,shortfilename),url);
		}
		return url;
	}
	public void CreateMoviePlayer()
	{
		var prm6=Pop();
		var prm5=Pop();
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		var size=ReadValue(prm3).AsGroup.AsV2;
		var file=ReadValue(prm4).AsString;
		var vol=Number64.Clamp(ReadValue(prm5).AsNumber,0,100);
		var loop=ReadValue(prm6).AsBoolean;
		if(!AllControls.ContainsKey(name))
		{
			var movie=UnityEngine.Object.Instantiate(SrcMovie,ControlsRect);
			movie.thisRect=movie.transform as RectTransform;
			movie.name=name;
			movie.Position=pos;
			movie.Size=size;
			movie.Content=LoadMovieUrl(file);
			movie.Volume=(float)vol;
			movie.IsLoop=loop;
			AllControls.Add(name,movie);
		}
	}
	/// <summary>
	/// Same as CreateMoviePlayer, and also registers the lowercased entry name as the player's
	/// ready event, after the control is in AllControls.
	/// </summary>
	public void BeginCreateMoviePlayer()
	{
		var prm7=Pop();
		var prm6=Pop();
		var prm5=Pop();
		var prm4=Pop();
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var pos=ReadValue(prm2).AsGroup.AsV2;
		var size=ReadValue(prm3).AsGroup.AsV2;
		var file=ReadValue(prm4).AsString;
		var vol=Number64.Clamp(ReadValue(prm5).AsNumber,0,100);
		var loop=ReadValue(prm6).AsBoolean;
		var func=ReadValue(prm7).AsString.ToLower();
		if(!AllControls.ContainsKey(name))
		{
			var movie=UnityEngine.Object.Instantiate(SrcMovie,ControlsRect);
			movie.thisRect=movie.transform as RectTransform;
			movie.name=name;
			movie.Position=pos;
			movie.Size=size;
			movie.Content=LoadMovieUrl(file);
			movie.Volume=(float)vol;
			movie.IsLoop=loop;
			AllControls.Add(name,movie);
			movie.SetReadyEvent(func);
		}
	}
	public void SetMoviePlayerVolume()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var vol=Number64.Clamp(ReadValue(prm2).AsNumber,0,100);
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				movie.Volume=(float)vol;
			}
		}
	}
	public void SetMoviePlayerLoop()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var loop=ReadValue(prm2).AsBoolean;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				movie.IsLoop=loop;
			}
		}
	}
	public void SetMoviePlayerTime()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var time=(float)ReadValue(prm2).AsNumber;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				movie.Value=time;
			}
		}
	}
	public void SetMoviePlayerColor()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var color=(Color)MColor.FromMemory(ReadValue(prm2));
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				movie.Color=color;
			}
		}
	}
	public void SetMoviePlayerMovie()
	{
		var prm2=Pop();
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var file=ReadValue(prm2).AsString;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				movie.Content=LoadMovieUrl(file);
			}
		}
	}
	public void GetMoviePlayerVolume()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var va=Number64.Zero;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				va=movie.Volume;
			}
		}
		Push(va);
	}
	public void GetMoviePlayerLoop()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var va=false;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				va=movie.IsLoop;
			}
		}
		Push(va?Number64.One:Number64.Zero);
	}
	public void GetMoviePlayerTime()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var va=Number64.Zero;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				va=movie.Value;
			}
		}
		Push(va);
	}
	public void GetMoviePlayerLength()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		var va=Number64.Zero;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				va=movie.Length;
			}
		}
		Push(va);
	}	
	public void MoviePlayerPlay()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				movie.Play();
			}
		}
	}
	public void MoviePlayerStop()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString;
		if(AllControls.ContainsKey(name))
		{
			var movie=AllControls[name] as MovieControl;
			if(null!=movie)
			{
				movie.Pause();
			}
		}
	}	
	

	//T时间功能
	public void Year()
	{
		var n=(Number64)DateTime.Now.Year;
		Push(n);
	}
	public void Month()
	{
		var n=(Number64)DateTime.Now.Month;
		Push(n);
	}
	public void Day()
	{
		var n=(Number64)DateTime.Now.Day;
		Push(n);
	}
	public void Hour()
	{
		var n=(Number64)DateTime.Now.Hour;
		Push(n);
	}
	public void Minute()
	{
		var n=(Number64)DateTime.Now.Minute;
		Push(n);
	}
	public void Second()
	{
		var n=(Number64)DateTime.Now.Second;
		Push(n);
	}
	public void MilliSecond()
	{
		var n=(Number64)DateTime.Now.Millisecond;
		Push(n);
	}
	/// <summary>
	/// RunTime counts seconds of running time and leaves out paused and busy time.
	/// </summary>
	public void TimeSinceStart()
	{
		var n=(Number64)RunTime;
		Push(n);
	}

	public void RunPath()
	{
		Push(new MString(WorkPath()));		
	}

	public void ResourcePath()
	{
		Push(new MString(PrivatePath));		
	}


	//I交互功能
	public void Shell()
	{
		var prm2=Pop();
		var prm1=Pop();
		var file=ReadValue(prm1).AsString;
		var param=ReadValue(prm2).AsString;
		try
		{
			if(Path.IsPathRooted(file))
			{
				System.Diagnostics.Process.Start(file,param);
			}
			else
			{
				System.Diagnostics.Process.Start(WorkPath()+"\\"+file,param);
			}
		}
		catch
		{}	
	}

	public void ConnectEasyNet()
	{
		var prm1=Pop();
		var address=ReadValue(prm1).AsString;
		Networks.Connect(address);
	}
	public void SendEasyNet()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var address=ReadValue(prm1).AsString;
		// Channel is clamped to 0–255 and content to the Int32 range before sending.
		var channel=(byte)(Int32)Number64.Clamp(ReadValue(prm2).AsNumber,0,255);
		var content=(Int32)Number64.Clamp(ReadValue(prm3).AsNumber,Int32.MinValue,Int32.MaxValue);
		Networks.SendEasy(address,channel,content);
	}
	/// <summary>
	/// Packs the first four items of the group, each clamped to 0–255, into one Int32 in
	/// BitConverter's machine byte order. On a little-endian machine, [1,2,3,4] becomes 0x04030201.
	/// The group needs at least four items.
	/// </summary>
	public void SendEasyNet4()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var address=ReadValue(prm1).AsString;
		var channel=(byte)(Int32)Number64.Clamp(ReadValue(prm2).AsNumber,0,255);
		var group=ReadValue(prm3).AsGroup;
		var bytes=new byte[4];
		for(var i=0;i<4;i++)
		{
			bytes[i]=(byte)(Int32)Number64.Clamp(ReadValue(group[i]).AsNumber,0,255);
		}
		var content=BitConverter.ToInt32(bytes,0);
		Networks.SendEasy(address,channel,content);
	}
	public void SendNet()
	{
		var prm3=Pop();
		var prm2=Pop();
		var prm1=Pop();
		var address=ReadValue(prm1).AsString;
		// Ports are clamped to 1024–65535, and each content byte to 0–255.
		var port=(UInt16)(Int32)Number64.Clamp(ReadValue(prm2).AsNumber,1024,65535);
		var gr=ReadValue(prm3).AsGroup;
		var content=new byte[gr.Count];
		for(var i=0;i<gr.Count;i++)
		{
			content[i]=(byte)(Int32)Number64.Clamp(ReadValue(gr[i]).AsNumber,0,255);
		}
		Networks.Send(address,port,content);
	}

	public void HandleReceiveEasyNet()
	{
		var prm1=Pop();
		var name=ReadValue(prm1).AsString.ToLower();
		Networks.SetReceiveEventEasy(name);
	}

	/// <summary>
	/// Pops the port and then the handler name, which is lowercased like the other event names.
	/// </summary>
	public void HandleReceiveNet()
	{
		var prm2=Pop();
		var prm1=Pop();
		var port=(UInt16)(Int32)Number64.Clamp(ReadValue(prm1).AsNumber,1024,65535);
		var name=ReadValue(prm2).AsString.ToLower();		
		Networks.SetReceiveEvent(port,name);
	}

	/// <summary>
	/// Only keys present in KeyCode_VK are sent. Flags are zero, so only a key press is sent, with
	/// no release.
	/// </summary>
	public void SendKeyDown()
	{
		var k1=Pop();
		var k=(KeyCode)(int)ReadValue(k1).AsNumber;
		if(KeyCode_VK.ContainsKey(k))
		{
			keybd_event(KeyCode_VK[k],0,0,0);
		}
	}
	public void SendMouseMoveTo()
	{
		var p1=Pop();
		var p=(Vector2)ReadValue(p1).AsGroup.AsV2;
		// Absolute mouse_event coordinates span 0–65535 across the screen: x 960 on a 1920-wide
		// screen gives 32767. The y value is not flipped here, unlike in MousePosition.
		mouse_event(MOUSEEVENTF_MOVE|MOUSEEVENTF_ABSOLUTE,(int)(p.x*65535/Screen.width),(int)(p.y*65535/Screen.height),0,0);
	}


	/// <summary>
	/// If the clipboard is busy, retries up to ten more times, sleeping 10 ms each time, and then
	/// gives up silently. The text is copied to unmanaged memory and handed to SetClipboardData.
	/// </summary>
	internal static void SetText(string text, int tries = 10)
	{
		if (!OpenClipboard(default(IntPtr)))
		{
			if (tries > 0)
			{
				System.Threading.Thread.Sleep(10);
				SetText(text, tries - 1);
			}
			return;
		}
		EmptyClipboard();
		SetClipboardData(13, Marshal.StringToHGlobalUni(text));
		CloseClipboard();
	}

	/// <summary>
	/// Returns an empty string when the format is not available or no data handle comes back.
	/// PasteText uses the same format number that SetText writes.
	/// </summary>
	internal static string GetText(int format)
	{
		string ReturnValue = string.Empty;
		OpenClipboard(default(IntPtr));
		if (IsClipboardFormatAvailable(format))
		{
			IntPtr clipData = GetClipboardData(format);
			if (clipData != IntPtr.Zero)
			{
				ReturnValue = Marshal.PtrToStringUni(clipData);
			}
		}
		CloseClipboard();
		return ReturnValue;
	}

	public void SendKeys()
	{
		var prm1=Pop();
		var text=ReadValue(prm1).AsString;
		// Uses Windows Forms SendKeys, so the text follows its key syntax, where some characters
		// are control codes and not literal keys.
		System.Windows.Forms.SendKeys.Send(text);
	}


	public void CopyText()
	{
		var prm1=Pop();
		var text=ReadValue(prm1).AsString;
		SetText(text);
	}
	public void PasteText()
	{
		var text=GetText(13);
		if(text!=null)
		{
			Push(new MString(text));
		}
		else
		{
			Push(new MString(""));
		}
	}

}
