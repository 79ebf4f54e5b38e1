using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Gestures;

namespace CyriLia.Framework.Components.Primitive
{	
	/// <summary>
	/// Interação de visualiação. A implementação desta interface define uma view
	/// </summary>
	public interface ICoreView: IDisposable 
	{   
        /// <summary>
        /// Evento de alteração de tamanho
        /// </summary>
		event NewSizeHandler ListenSizeUpdate;

	    /// <summary>
	    /// Raised on hierarchy changes. The handler receives the view involved.
	    /// </summary>
	    event ViewHandler ViewAdded;

        event ViewHandler ViewRemoved;

        event ViewHandler ChangeSuperview;

        event ViewHandler RemovedFromSuperView;

        /// <summary>
        /// Nome do elemento
        /// </summary>
        string Name { get; set; }
		
        /// <summary>
        /// Subviews are held in a HashSet. It has no order and no duplicates, so z-order must come
        /// from BringToFront or AddSubViewAbove, not from the set.
        /// </summary>
        HashSet<ICoreView> SubViews { get; }

	    /// <summary>
	    /// The task completes with true once the native view is ready. Await it before relying on
	    /// layout or native calls.
	    /// </summary>
	    Task<bool> PrepareView { get; }

        /// <summary>
        /// The colour is passed as a hex string.
        /// </summary>
        void SetBackgroundColor(string hex);
	    
        #region Dimensões
		/// <summary>
		/// Rect and the separate X, Y and Center members describe the same frame, so setting one
		/// must be reflected in the others.
		/// </summary>
		ICoreRect Rect { get; set; }   
		       
        ICorePoint Center { get; set; }   
		
		/// <summary>
		/// Parent is settable, but changing it alone does not move the view; use AddSubView or
		/// RemoveFromSuperView.
		/// </summary>
		ICoreView Parent { get; set; }      
		
        int X { get; set; }
      
        int Y { get; set; }
      
        /// <summary>
        /// Ponto de ancoragem do eixo X
        /// [0:1]
        /// </summary>
        double AnchorX { get; set; }

        /// <summary>
        /// Ponto de ancoragem do eixo Y
        /// [0:1]
        /// </summary>
        double AnchorY { get; set; }

        /// <summary>
        /// Indica se o comportamento padrão ao ser renderizado é cortar pixeis que estão fora do nativeObject do elemento
        /// </summary>
        bool ClipsToBounds { get; set; }

        /// <summary>
        /// Obtem um elemento ICoreRect referênte ao nativeObject da tela inteira
        /// </summary>
        /// <returns>Nativo nativeObject elemento ICoreRect</returns>
        ICoreRect Bounds();
		#endregion

        /// <summary>
        /// Gerar uma imagem do nativeObject de visualização
        /// </summary>
        /// <returns>Objeto de imagem</returns>
		ICoreBitmap ViewToImage();

        /// <summary>
        /// Asynchronous form of ViewToImage that returns encoded image bytes. The caller owns and
        /// disposes the returned stream.
        /// </summary>
        Task<Stream> ViewToImageDataAsync();

        /// <summary>
        /// Gera um rect com a tela inteira porem base na escala atual (levar em conta a variavel DPI)
        /// </summary>
        /// <returns>Representa a tela inteira</returns>
        ICoreRect FullRect();

        /// <summary>
        /// Gera um rect do tamanho da tela base na largura e escala atual (levar em conta a variavel DPI)
        /// </summary>
        /// <returns>Representação de tela</returns>
        ICoreRect FullWidth();

        /// <summary>
        /// Gera um rect do tamanho da tela base na altura e escala atual (levar em conta a variavel DPI)
        /// </summary>
        /// <returns>Rect</returns>
        ICoreRect FullHeight();
        
        /// <summary>
        /// Converte uma area do elemento(rect) de acordo com o nativeObject de outro elemento
        /// </summary>
        /// <param name="rect">Rect para transformação</param>
        /// <param name="toView">Elemento destino</param>
        /// <returns>Área convertida </returns>
        ICoreRect ConvertRect(ICoreRect rect, ICoreView toView);

        /// <summary>
        /// Point counterpart of ConvertRect. It maps a point from this view's coordinates into
        /// toView's.
        /// </summary>
        ICorePoint ConvertPoint(ICorePoint point, ICoreView toView);

        /// <summary>
        /// Scale and Alpha are floats. Alpha is expected in [0, 1].
        /// </summary>
        float Scale { get; set; }

        float Alpha { get; set; }

	    /// <summary>
	    /// IsHidden is read-only. Change visibility with Hidden(bool).
	    /// </summary>
	    bool IsHidden { get; }

        float CornerRadius { get; set; }

		/// <summary>
		/// Exibe ou esconde o elemento
		/// </summary>
		/// <param name="hidden">Quando verdadeiro o elemento ficara invisivel</param>
	    void Hidden(bool hidden);

        /// <summary>
        /// Envia a camada para a visão do usuário
        /// </summary>
        void BringToFront();

        /// <summary>
        /// Adiciona um sub elemento no elemento
        /// </summary>
        /// <param name="view">Subview</param>
        void AddSubView(ICoreView view);

        /// <summary>
        /// Adiciona os elemento de com alguma referencia
        /// </summary>
        /// <param name="view">Subview</param>
        /// <param name="viewReference">Referencia de elemento</param>
        void AddSubViewAbove(ICoreView view, ICoreView viewReference);

        /// <summary>
        /// Remove o subview do elemento
        /// </summary>
        /// <param name="view">SubView</param>
        void RemoveSubView(ICoreView view);

        /// <summary>
        /// Detaches all subviews without disposing them. Use DisposeSubViews when they will not be
        /// reused.
        /// </summary>
        void RemoveAllSubViews();

        /// <summary>
        /// Detaches this view from its parent. The RemovedFromSuperView event reports this.
        /// </summary>
        void RemoveFromSuperView();

        /// <summary>
        /// Disposes the subviews as well as removing them. They must not be used afterwards.
        /// </summary>
        void DisposeSubViews();
		
		/// <summary>
		/// Obtem a instancia nativa do elemento
		/// </summary>
		/// <typeparam name="T">Tipo do elemento nativo</typeparam>		
		/// <returns>Instancia nativa do elemento</returns>
        T NativeView<T>();

        /// <summary>
        /// Alterar o elemento nativo
        /// </summary>
        /// <param name="nativeView">Novo elemento</param>
        /// <typeparam name="T">Tipo nativo da view</typeparam>
        /// <returns>Operação realizada com sucesso</returns>
        bool ReplaceNativeView<T>(T nativeView);

        /// <summary>
        /// Returns the parent's rect. Without a parent there is no rect to return.
        /// </summary>
        ICoreRect SuperRect();

	    /// <summary>
	    /// When false, the view ignores touches, including its gestures.
	    /// </summary>
	    bool UserInteraction { get; set; }

        #region Gestures

	    /// <summary>
	    /// Gestures are held in a HashSet, so adding the same recognizer twice keeps one entry.
	    /// </summary>
	    HashSet<ICoreGestureRecognizer> Gestures { get; }
        
        void RemoveAllGestures();

        void AddGesture(ICoreGestureRecognizer gesture);

        void RemoveGesture(ICoreGestureRecognizer gesture);

        #endregion

        /// <summary>
        /// Inclui um objeto de descrição para o elemento
        /// </summary>
        /// <param name="description">Descrição do elemento</param>
        /// <param name="content">Conteúdo do elemento</param>
	    void AccessibilityInfo(string description, string content);

        /// <summary>
        /// Adds an accessibility element covering only the given rect, so several areas can
        /// describe parts of one view.
        /// </summary>
        void AddAccessibilityArea(string description, string content, ICoreRect rect);

        /// <summary>
        /// Aplicar uma animação em um elemento
        /// </summary>
        /// <param name="animation">Tipo de efeito</param>
        /// <param name="duration">Duração da animação</param>
        /// <param name="delay">Delay da animação</param>
        /// <param name="start">Inicio da animação</param>
        /// <param name="end">Ao termino da animação</param>
        void ApplyAnimation(ICoreViewAnimation animation, float duration = 0.3f, float delay = 0, Action start = null, Action end = null);

        /// <summary>
        /// The same as the overload above, plus an explicit transition.
        /// </summary>
        void ApplyAnimation(ICoreViewAnimation animation, float duration, float delay, CoreTransition transition, Action start = null, Action end = null);

        /// <summary>
        /// Applies several animations together with one duration and delay. The list must not be
        /// modified while they run.
        /// </summary>
        void ApplyAnimations(List<ICoreViewAnimation> animations, float duration = 0.3f, float delay = 0, Action start = null, Action end = null);

        void ApplyAnimations(List<ICoreViewAnimation> animations, float duration, float delay, CoreTransition transition, Action start = null, Action end = null);
	}
}
