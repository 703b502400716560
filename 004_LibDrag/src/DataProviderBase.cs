using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Lib.Base;

namespace Lib.Drag
{
    /// <summary>
    /// IDataProvider 인터페이스를 상속받아 표준 역활을 수행하는 클래스입니다.
    /// </summary>
    /// <typeparam name="TSourceContainer">드래그 대상 Source가 될 포함 컨테이너</typeparam>
    /// <typeparam name="TSourceObject">드래그 대상 Source가 될 객체</typeparam>
    public class DataProviderBase<TSourceContainer, TSourceObject> : IDataProvider
        where TSourceContainer : UIElement
        where TSourceObject : UIElement
    {
        /// <summary>
        /// DataProviderBase 생성자
        /// </summary>
        /// <param name="dataFormatString">DataProvider의 포멧 문자열</param>
        /// <param name="exceptTypes">MouseDown시 파생 대상에서 제외할 UIElement 타입</param>
        /// <param name="exceptNames">MouseDown시 파생 대상에서 제외할 UI 요소의 Name</param>
        /// <param name="allowedEffects">허용할 DragDropEffects</param>
        public DataProviderBase(string dataFormatString
            , List<Type> exceptTypes = null, List<string> exceptNames = null, DragDropEffects allowedEffects = DragDropEffects.Move)
        {
            // Null lists become empty lists, so the exclusion loops never meet null.
            _exceptTypes = exceptTypes ?? new List<Type>();
            _exceptNames = exceptNames ?? new List<string>();
            SourceDataFormat = dataFormatString;
            _allowedEffects = allowedEffects;
        }

        private readonly List<Type> _exceptTypes;   // 파생에서 제외할 타입
        private readonly List<string> _exceptNames; // 파생에서 제외할 이름
        private readonly DragDropEffects _allowedEffects;
        private bool _escapePressed;
        private DragDropEffects? _effects;

        /// <summary>
        /// 수락과 함께 끝났을 때 발생하는 이벤트
        /// </summary>
        public event EventHandler<DragingDataEventArgs<TSourceObject>> Droped;

        /// <summary>
        /// FeedBack을 커스터마이징 할 수 있기 위한 별도 이벤트
        /// </summary>
        public event EventHandler DropedIt;

        /// <summary>
        /// Esc가 눌러진 가운데 끝났을 때 발생하는 이벤트
        /// </summary>
        public event EventHandler EscPressed;

        /// <summary>
        /// Drag 될 때 Data를 얻기 위한 이벤트
        /// </summary>
        public event EventHandler<DragDataEventArgs<object>> GetDragData;

        /// <summary>
        /// Drag 될 때 Text를 얻기 위한 이벤트
        /// </summary>
        public event EventHandler<DragPureStringEventArgs<TSourceContainer, TSourceObject>> GetDragPureString;

        /// <summary>
        /// Drag Adorner 표현에 수치를 표시해야할 때 나타낸다.
        /// </summary>
        public event EventHandler<DragNoEventArgs> GetDragNo;

        /// <summary>
        /// Drag될 때 커서모양을 대체하기 위해 처리하는 이벤트
        /// </summary>
        public event GiveFeedbackEventHandler GiveFeedback;

        /// <summary>
        /// Drag 될 때 Drag 사용을 위한 가공된 객체를 리턴한다.
        /// </summary>
        public event EventHandler<DragingDataEventArgs<TSourceObject>> StartDrag;

        /// <summary>
        /// Drag가 처리되지 전 단계에서 Drag를 취소하게 할 수 있는 기능을 제공한다.
        /// </summary>
        public event EventHandler<DragCancelEventArgs<TSourceObject>> DragCancel;

        private readonly List<DefaultAdorner> _dragAdorners = new List<DefaultAdorner>();
        private List<UIElement> _adornerParents = new List<UIElement>();
        private DragDropKeyStates _keyStates;

        /// <summary>
        /// Drag Adorner 목록
        /// </summary>
        public List<DefaultAdorner> DragAdorners
        {
            get { return _dragAdorners; }
        }

        /// <summary>
        /// Drag하여 Drop시 전달할 Data
        /// </summary>
        public object DragData { get; set; }

        /// <summary>
        /// Drag 중 Esc를 눌렀는지 확인한다.
        /// </summary>
        public bool EscapePressed
        {
            get { return _escapePressed; }
        }

        /// <summary>
        /// Drag가 처리되는 동안 사용자가 누르고 있는 키보드 상태
        /// </summary>
        public DragDropKeyStates KeyStates
        {
            get { return _keyStates; }
        }

        /// <summary>
        /// Drag시 허용한 DragDropEffects
        /// </summary>
        public virtual DragDropEffects AllowedEffects
        {
            get { return _allowedEffects; }
        }

        /// <summary>
        /// Drag되는 과정에서 Esc를 눌러 끝났다면 DragDropEffects.None이 넘어옴
        /// </summary>
        public DragDropEffects? Effects
        {
            get { return _effects; }
        }

        /// <summary>
        /// Drag 중 마우스 다운한 최종 Depth의 객체
        /// </summary>
        public object OriginalSourceObject { get; set; }

        /// <summary>
        /// Drag Source가 될 컨테이너
        /// </summary>
        public object SourceContainer { get; set; }

        /// <summary>
        /// Drop시 사용될 원본 DataFormat
        /// </summary>
        public string SourceDataFormat { get; private set; }

        /// <summary>
        /// Drag Source가 될 객체
        /// </summary>
        public object SourceObject { get; set; }

        /// <summary>
        /// 마우스 포인터의 최초 시작 좌표
        /// </summary>
        public Point StartPosition { get; set; }

        /// <summary>
        /// Drag시 사용되는 Adorner 표현 여부를 반환한다.
        /// </summary>
        public virtual bool HasAdorner
        {
            get { return true; }
        }

        ///<summary>
        /// QueryCountinueDrag 이벤트에서 마우스가 캡쳐된 상태로 변경한다.
        /// 구현한 클래스는 다음과 같이 구현하여야 함 :
        /// query.Action = DragAction.Continue;
        ///</summary>
        public virtual bool NeedsCaptureMouse
        {
            get { return false; }
        }

        /// <summary>
        /// Drag된 Source가 Drop 되었을 때 처리하기 위해 호출된다.
        /// </summary>
        /// <param name="resultEffects"></param>
        public virtual void DoDroped(DragDropEffects resultEffects)
        {
            // DropedIt is raised before Droped, so custom feedback runs before the drop handlers.
            OnDropedIt();
            // SourceObject must be a TSourceObject here or the cast throws.
            OnDroped(new DragingDataEventArgs<TSourceObject>((TSourceObject)SourceObject));
        }

        /// <summary>
        /// Drag 시에 보여지는 마우스 모양을 변경하여 준다.
        /// </summary>
        public virtual void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Move and Copy use the system cursors and are marked handled. Other effects stay
            // unhandled, and the GiveFeedback subscribers are raised in every case.
            if (e.Effects == DragDropEffects.Move)
            {
                e.UseDefaultCursors = true;
                e.Handled = true;
            }
            else if (e.Effects == DragDropEffects.Copy)
            {
                e.UseDefaultCursors = true;
                e.Handled = true;
            }

            // Records the most recent effect on every feedback call, so Effects holds the last
            // value reported before the drop.
            _effects = e.Effects;
            OnGiveFeedback(e);
        }

        // 드래그중 키보드 입력 확인
        public virtual void DragSource_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Overwritten on every query. EscPressed can fire more than once if Escape stays down
            // across several queries.
            _escapePressed = e.EscapePressed;
            _keyStates = e.KeyStates;

            if (e.EscapePressed)
                OnEscPressed();
        }

        // 드래그 대상 컨테이너, Source, Drag를 최초 요청한 아이템들을 확인하여 드래그를 계속할지 확인한다.
        public virtual bool IsSupportedContainerAndObject(bool initFlag
            , object dragSourceContainer, object dragSourceObject, object dragOriginalSourceObject, object dragSource)
        {
            // 드래그 대상 리스트에 입력된 속성들은 드래그를 원천 방지합니다
            if (IsInExceptTypes(dragOriginalSourceObject))
                return false;

            // Falls back to walking up from the original source when the given object is not a
            // TSourceObject. The original source must then be a DependencyObject or the cast
            // throws.
            TSourceObject current = (dragSourceObject as TSourceObject)
                ?? UIHelper.FindParentControlIncludingMe<TSourceObject, TSourceContainer>((DependencyObject)dragOriginalSourceObject);
            if (current == null)
                return false;

            TSourceContainer parent = (dragSourceContainer as TSourceContainer)
                ?? UIHelper.FindParentControlIncludingMe<TSourceContainer>((DependencyObject)dragOriginalSourceObject);
            if (parent == null)
                return false;

            // The drag only proceeds when the element raising it is the same container that was
            // resolved above, so a nested container of the same type cannot start a drag for an
            // outer one.
            if (!Equals(dragSource, parent))
                return false;

            var dragCancelEventArgs = new DragCancelEventArgs<TSourceObject>(current);
            // Subscribers can veto here, after every structural check has passed.
            OnDragCancel(dragCancelEventArgs);
            if (dragCancelEventArgs.IsCancel)
                return false;

            // With initFlag false this is a pure check: DragCancel is still raised, but no stored
            // state changes.
            if (initFlag)
            {
                // Resets the key state, effects and Escape flag before storing the new source, so
                // values from an earlier drag do not carry over.
                Init();

                SourceContainer = parent;
                SourceObject = current;
                OriginalSourceObject = dragOriginalSourceObject;
            }

            return true;
        }

        /// <summary>
        /// DataObject에 Data를 설정하는 과정
        /// </summary>
        /// <param name="data">설정할 DataObject</param>
        public virtual void SetData(ref DataObject data)
        {
            var dragPureStringEventArgs = new DragPureStringEventArgs<TSourceContainer, TSourceObject>(this);
            OnGetDragPureString(dragPureStringEventArgs);

            // Text formats are added only for a non-null string; an empty string is still set.
            if (dragPureStringEventArgs.DragPureString != null)
            {
                // The same string goes under three format names so that targets asking for any
                // common text format can read it.
                data.SetData("Text", dragPureStringEventArgs.DragPureString);
                data.SetData("UnicodeText", dragPureStringEventArgs.DragPureString);
                data.SetData("System.String", dragPureStringEventArgs.DragPureString);
            }

            // The provider instance itself is stored under its own format, so a target reading
            // that format gets this object and its SourceObject and DragData.
            data.SetData(SourceDataFormat, this);
        }

        /// <summary>
        /// Drag Adorner를 지운다.
        /// </summary>
        public void ClearDragAdorners()
        {
            foreach (var adorner in _dragAdorners)
            {
                // Every tracked adorner was added to a layer in AddAdorner, so its parent is that
                // layer.
                var layer = (AdornerLayer)adorner.Parent;
                layer.Remove(adorner);
            }

            _dragAdorners.Clear();
        }

        /// <summary>
        /// Drag 이벤트가 발생될 때 처리 과정
        /// </summary>
        /// <param name="sourceObject">SourceObject</param>
        public void DragSource_GetDragData(object sourceObject)
        {
            var dragDataEvent = new DragDataEventArgs<object>(sourceObject, null);
            OnGetDragData(dragDataEvent);

            // DragData is overwritten on every call with whatever the args hold after the handlers
            // run.
            DragData = dragDataEvent.DragData;
        }

        /// <summary>
        /// 드래그하여 옴겨진 개수를 얻는다.
        /// </summary>
        /// <param name="dragNo">드래그하여 옴겨진 개수</param>
        public void DragSource_GetDragNo(out int dragNo)
        {
            var dragNoEvent = new DragNoEventArgs();
            OnGetDragNo(dragNoEvent);
            dragNo = dragNoEvent.Vaule;
        }

        /// <summary>
        /// StartDrag 이벤트 처리
        /// </summary>
        /// <param name="sourceObject"></param>
        public void DragSource_StartDrag(object sourceObject)
        {
            OnStartDrag(new DragingDataEventArgs<TSourceObject>((TSourceObject)sourceObject));
        }

        /// <summary>
        /// Drag가 처리되어진 상태 정보를 초기화한다.
        /// </summary>
        public void Init()
        {
            _keyStates = DragDropKeyStates.None;
            _effects = null;
            _escapePressed = false;
        }

        /// <summary>
        /// DragAdorner의 마우스 포인터 좌표를 업데이트 한다.
        /// </summary>
        public void RefreshMousePointForDragAdorners()
        {
            foreach (var adorner in _dragAdorners)
            {
                adorner.UpdateToMousePosition();
            }
        }

        /// <summary>
        /// Adorner의 부모를 설정한다.
        /// </summary>
        /// <param name="adornerParents"></param>
        public void SetAdornerParents(params UIElement[] adornerParents)
        {
            // Replaces any earlier list. Calling with no arguments leaves it empty, which falls
            // back to the main window.
            _adornerParents = adornerParents.ToList<UIElement>();
        }

        /// <summary>
        /// Drag Adorner 대상 Contaier에 DragAdorner를 생성하고 준비한다.
        /// </summary>
        public void SetAdorners()
        {
            if (!HasAdorner)
                return;

            int dragNo;
            DragSource_GetDragNo(out dragNo);

            // 부모 Contaier로 UIElement를 설정하지 않은 경우 기본적으로 Grid Root 영역을 반환함
            if (_adornerParents == null || _adornerParents.Count == 0)
            {
                // With no parents set, the main window's content is used. That content must be a
                // UIElement.
                AddAdorner((UIElement)Application.Current.MainWindow.Content, dragNo);
            }
            else
            {
                foreach (UIElement uiElement in _adornerParents)
                    AddAdorner(uiElement, dragNo);
            }
        }

        private void AddAdorner(UIElement adornedElement, int dragNo)
        {
            var currentAdorer = new DefaultAdorner(adornedElement, (UIElement)SourceObject, StartPosition, dragNo, 0.3);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(adornedElement);

            // Elements with no adorner layer above them are skipped, so SetAdorners can create
            // fewer adorners than parents, or none.
            if (layer == null)
                return;

            layer.Add(currentAdorer);
            // Only adorners already placed in a layer are tracked, which is what lets
            // ClearDragAdorners cast Parent to AdornerLayer.
            _dragAdorners.Add(currentAdorer);
        }

        private void OnDroped(DragingDataEventArgs<TSourceObject> e)
        {
            // Copies the delegate first so a handler removed between the null check and the call
            // cannot cause a null invocation.
            var eh = Droped;
            if (eh != null) eh(this, e);
        }

        private void OnEscPressed()
        {
            var eh = EscPressed;
            if (eh != null) eh(this, EventArgs.Empty);
        }

        private void OnGetDragData(DragDataEventArgs<object> e)
        {
            var eh = GetDragData;
            if (eh != null) eh(this, e);
        }

        private void OnGetDragNo(DragNoEventArgs e)
        {
            var eh = GetDragNo;
            if (eh != null) eh(this, e);
        }

        private void OnDragCancel(DragCancelEventArgs<TSourceObject> e)
        {
            var eh = DragCancel;
            if (eh != null) eh(this, e);
        }

        private void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            var eh = GiveFeedback;
            if (eh != null) eh(this, e);
        }

        private void OnStartDrag(DragingDataEventArgs<TSourceObject> e)
        {
            var eh = StartDrag;
            if (eh != null) eh(this, e);
        }

        private void OnDropedIt()
        {
            var eh = DropedIt;
            if (eh != null) eh(this, EventArgs.Empty);
        }

        private void OnGetDragPureString(DragPureStringEventArgs<TSourceContainer, TSourceObject> e)
        {
            var eh = GetDragPureString;
            if (eh != null) eh(this, e);
        }

        private bool IsInExceptTypes(object o)
        {
            // Only an exact type match excludes; derived types still pass.
            foreach (Type type in _exceptTypes)
            {
                if (o.GetType() == type)
                    return true;
            }

            // Names are checked only for FrameworkElement, and only on the original source itself,
            // not its ancestors.
            FrameworkElement fe = o as FrameworkElement;
            if (fe != null)
            {
                foreach (string name in _exceptNames)
                {
                    if (fe.Name == name)
                        return true;
                }
            }
            return false;
        }
    }
}
