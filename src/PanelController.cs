using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

public class PanelController : MonoBehaviour {

	public enum PanelType{Portrait, Landscape, Comic};
	public PanelType panelType;
	public enum PageFit{Horizontally, Vertically};	
	[SerializeField]private PageFit pageFit;

	[HideInInspector]
	public RectTransform rt;
	public Image[] img;
	public Sprite defaultSprite;
	public Texture2D missingTexturePlaceHolder;

	System.Action OnMoveComplete;
	System.Action<int> OnPageLoaded;
	public RectTransform canvasTransform;

	GridLayoutGroup grid;
	Texture2D[] pageTex = new Texture2D[2];
	WWW[] www = new WWW[2];
	[SerializeField]
	PageData[] pageData = new PageData[ 2 ];

	AbstractGoTween pageTween;
	float targetPos;
	float _panelAlpha = 0;

	float zoomInTime = 0.35f;

	float posX;
	[SerializeField]private float tHeight, tWidth, pageTextureRatio;
	[SerializeField]private float pageWidth, pageHeight, pageMargin;

	float rescaledWidth, rescaledHeight, tPageHeight, tPageWidth, diff;
	float cameraX = 1, cameraY = 1;

	[SerializeField]private bool _swapped = false;
	public bool IsSwapped
	{
		get
		{
			return _swapped;
		}
	}

	void Awake()
	{
		rt = this.GetComponent<RectTransform>();
		grid = this.GetComponent<GridLayoutGroup>();

		//Determine the panel type unless comic
		if( panelType != PanelType.Comic )
		{
			if(Screen.width > Screen.height)
			{
				panelType = PanelType.Landscape;
			}else{
				panelType = PanelType.Portrait;
			}
		}
	}

	public void Reset()
	{
		pageData[ 0 ] = null;
		pageData[ 1 ] = null;
		pageTex[ 0 ] = null;
		pageTex[ 1 ] = null;
		panelToSet = -1;

		PanelAlpha = 1;

		for( int i = 0; i < img.Length; i++ )
		{
			img[i].sprite = defaultSprite;
		}

		//Determine the panel type unless comic
		if( panelType != PanelType.Comic )
		{
			if(Screen.width > Screen.height)
			{
				panelType = PanelType.Landscape;
			}else{
				panelType = PanelType.Portrait;
			}
		}

		if( rt != null )
		{
			posX = -2048;
			rt.anchoredPosition = new Vector2( -2048, 0 );
		}
	}

	public bool IsMoving()
	{
		return pageTween != null && pageTween.state == GoTweenState.Running;
	}

	public void MoveTo( float xPos, System.Action moveCompleteAction = null )
	{
		OnMoveComplete = moveCompleteAction;

		targetPos = xPos;
		SoundManager.instance.PlayPageTurnSound();
		this.rt.SetAsLastSibling();
		posX = rt.anchoredPosition.x;
		pageTween = Go.to( this, 0.35f, new GoTweenConfig()
		           .floatProp( "PageX", targetPos )
		           .setEaseType( GoEaseType.QuadInOut )
		           .onComplete( OnMoveCompleted ) );
	}

	public float PanelAlpha
	{
		get
		{
			return _panelAlpha;
		}
		set
		{
			if( value != _panelAlpha )
			{
				_panelAlpha = value;
				Color c = new Color(1, 1, 1, _panelAlpha);
				for( int i = 0; i < img.Length; i++ )
				{
					img[i].color = c;
				}
			}
		}
	}

	public float PageX
	{
		get
		{
			return posX;
		}
		set
		{
			posX = value;
			rt.anchoredPosition = new Vector2( posX, rt.anchoredPosition.y );
		}
	}

	void OnMoveCompleted( AbstractGoTween tween )
	{
		if( OnMoveComplete != null )
		{
			OnMoveComplete();
		}
	}

	public void UpdatePageSize()
	{
		//Can't update without page data
		if( pageData == null || pageData.Length <= 0 || pageData[ 0 ] == null )
		{
			return;
		}

		//Fetch the Rect Transform component to resize
		if( rt == null )
		{
			rt = this.GetComponent<RectTransform>();
		}

		//Fetch the grid layout component to update it
		if( grid == null )
		{
			grid = this.GetComponent<GridLayoutGroup>();
		}

		//Calculate page width and height based on content size
		pageWidth = rt.rect.width;
		pageHeight = rt.rect.height;

		//Get page texture ratio
		float r = this.pageTextureRatio;
		if( GetPageTextureRatio( out r ) )
		{
			this.pageTextureRatio = r;
		}

		//Determine fit
		float screenRatio = GetScreenRatio();
		if( panelType != PanelType.Comic ) panelType = Screen.width > Screen.height ? PanelType.Landscape : PanelType.Portrait;
		if( screenRatio < pageTextureRatio )
		{
			this.pageFit = PageFit.Horizontally;
		}else{
			this.pageFit = PageFit.Vertically;
		}

		if( this.pageFit == PageFit.Horizontally )
		{
			tHeight = ( pageWidth / pageTextureRatio );
			this.pageMargin = Mathf.Abs( tHeight - pageHeight ) * 0.5f;
			this.pageHeight = tHeight;
		}else{ 
			tWidth = pageHeight * ( pageTextureRatio );
			this.pageMargin = Mathf.Abs( tWidth - pageWidth ) * 0.5f;
			this.pageWidth = tWidth;
		}

		//Update the grid layout cell size
		if( panelType != PanelType.Comic && this.grid != null )
		{
			if( panelType == PanelType.Landscape )
			{
				grid.cellSize = new Vector2( this.pageWidth * 0.5f, this.pageHeight );
			}else{
				grid.cellSize = new Vector2( this.pageWidth, this.pageHeight );
			}
		}
	}

	public void SwapPanels()
	{
		if (Debug.isDebugBuild)
			Debug.Log (this.gameObject.name+":  SwapPanels: _swapped: " + _swapped);

		if( _swapped == true )
		{
			return;
		}

		this.img[1].GetComponent<RectTransform>().SetAsFirstSibling();

		PageData pageDataToSwap = pageData[0];
		if (Debug.isDebugBuild)
			Debug.Log(this.gameObject.name+":  SwapPanels: pageDataToSwap: " + pageDataToSwap.assetFilename);
		pageData[0] = pageData[1];
		pageData[1] = pageDataToSwap;
		if (Debug.isDebugBuild) {
			Debug.Log (this.gameObject.name + ":  SwapPanels: CurrentPageIndex: " + ReaderController.Instance.CurrentPageIndex);
			if (pageData [0] != null)
				Debug.Log (this.gameObject.name + ":  SwapPanels: pageData[ 0 ]: " + pageData [0].assetFilename);
			if (pageData [1] != null)
				Debug.Log (this.gameObject.name + ":  SwapPanels: pageData[ 1 ]: " + pageData [1].assetFilename);
		}

		_swapped = true;
	}

	public void ResetSwap()
	{
		if (Debug.isDebugBuild)
			Debug.Log (this.gameObject.name+":  ResetSwap: _swapped: " + _swapped);

		if( _swapped == false )
		{
			return;
		}

		this.img[1].GetComponent<RectTransform>().SetAsLastSibling();

		PageData pageDataToSwap = pageData[0];
		if (Debug.isDebugBuild)
			Debug.Log(this.gameObject.name+":  ResetSwap: pageDataToSwap: " + pageDataToSwap.assetFilename);
		pageData[0] = pageData[1];
		pageData[1] = pageDataToSwap;
		if (Debug.isDebugBuild) {
			Debug.Log (this.gameObject.name + ":  ResetSwap: CurrentPageIndex: " + ReaderController.Instance.CurrentPageIndex);
			if (pageData [0] != null)
				Debug.Log (this.gameObject.name + ":  ResetSwap: pageData[ 0 ]: " + pageData [0].assetFilename);
			if (pageData [1] != null)
				Debug.Log (this.gameObject.name + ":  ResetSwap: pageData[ 1 ]: " + pageData [1].assetFilename);
		}

		_swapped = false;
	}


	
	public bool GetPageTextureRatio( out float textureRatio )
	{
		textureRatio = 1;

		bool valid = true;

		//Check for valid data
		if( ReaderController.Instance == null || pageTex == null || pageTex.Length <= 0 || pageTex[ 0 ] == null )
		{
			valid = false;
		}else{

			bool isComic = ReaderController.Instance.IsComic;

			try
			{
				//First test if it is landscape and not a comic
				if( panelType == PanelType.Landscape && isComic == false )
				{
					//ratio is twice the width over the height
					textureRatio = (float)(pageTex[ 0 ].width * 2)/(float)pageTex[ 0 ].height;
				}else if( panelType == PanelType.Landscape && isComic == true )
				{
					//Else if it is landscape and a comic, use the texture ratio as is
					textureRatio = (float)pageTex[ 0 ].width/(float)pageTex[ 0 ].height;

				}else if( panelType != PanelType.Landscape && isComic == true )
				{
					//Else if we are not landscape and it is a comic
					
					textureRatio = (pageTex[ 0 ].width*0.5f)/pageTex[ 0 ].height;
				}else{

					textureRatio = (float)pageTex[ 0 ].width/(float)pageTex[ 0 ].height;
				}
			}catch
			{
				valid = false;

				if (Debug.isDebugBuild)
					Debug.LogError ("PanelController: GetPageTextureRatio: EXCEPTION");
			}
		}



		return valid;
	}

	public PageData GetPageData( int index )
	{
		if( index < 0 || index > 1 || pageData == null || pageData.Length <= 0 )
		{
			return null;
		}

		return pageData[ index ];
	}

	public PageData GetPageDataForSide( PageSide side )
	{
		for( int i = 0; i < pageData.Length; i++ )
		{
			if( pageData[ i ] != null && pageData[ i ].side == side )
			{
				return pageData[ i ];
			}
		}

		return null;
	}

	public PageData GetPageDataByPageNumber( int pageNum )
	{
		if( pageData != null && pageData.Length > 0)
		{
			if( pageData[0].pageNumber == pageNum)
			{
				return pageData[0];
			}else if( pageData[1] != null && pageData[1].pageNumber == pageNum)
			{
				return pageData[1];
			}

		}
		Debug.LogWarning ("GetPageDataByPageNumber cant find page " + pageNum);

		return null;
	}


	public void ZoomOutFromComicStrip( int panelNum, PageSide side, System.Action zoomCompleteCallback )
	{
		if( this.alphaTween != null ) this.alphaTween.destroy();
		if( this.positionTween != null ) this.positionTween.destroy();
		this.zoomCompleteAction = zoomCompleteCallback;

		RectTransform rt = ReaderController.Instance.zoomInPanel;

		//Get the rect to use for animations
		Rect r = CalculateComicStripRect( panelNum, side );

		//Convert position to screen space
		Vector3 p = new Vector3(r.position.x, r.position.y) - new Vector3( this.rt.rect.width, this.rt.rect.height )*0.5f;

		//initial setup
		rt.anchoredPosition3D = Vector2.zero;
		rt.sizeDelta = new Vector2( this.rt.rect.width, this.rt.rect.height );
		rt.SetAsLastSibling();

		ReaderController.Instance.zoomInImage.sprite = GetComicPanelSprite( panelNum, side );

		//Set initial state
		PanelAlpha = 0;

		//Start the tween
		alphaTween = Go.to ( this, zoomInTime, new GoTweenConfig()
		                    .floatProp( "PanelAlpha", 1 )
		                    .setEaseType( GoEaseType.Linear )
		                    );

		positionTween = Go.to( rt, zoomInTime, new GoTweenConfig()
		                      .anchoredPosition3D( p )
		                      .sizeDelta( r.size)
		                      .setEaseType( GoEaseType.Linear )
		                      .onComplete( ZoomOutComplete ) );	
	}

	public void ZoomInToComicStrip( int panelNum, PageSide side, System.Action zoomCompleteCallback )
	{
		if( this.alphaTween != null ) this.alphaTween.destroy();
		if( this.positionTween != null ) this.positionTween.destroy();
		this.zoomCompleteAction = zoomCompleteCallback;

		RectTransform rt = ReaderController.Instance.zoomInPanel;

		//Get the rect to use for animations
		Rect r = CalculateComicStripRect( panelNum, side );

		//Convert position to screen space
		Vector3 p = new Vector3(r.position.x, r.position.y) - new Vector3( this.rt.rect.width, this.rt.rect.height )*0.5f;

		//initial setup
		rt.anchoredPosition3D = p;
		rt.sizeDelta = r.size;
		rt.SetAsLastSibling();

		ReaderController.Instance.zoomInImage.sprite = GetComicPanelSprite( panelNum, side );

		//Start the tween
		
		alphaTween = Go.to ( this, zoomInTime, new GoTweenConfig()
		                    .floatProp( "PanelAlpha", 0 )
		                    .setEaseType( GoEaseType.Linear ));
		

		positionTween = Go.to( rt, zoomInTime, new GoTweenConfig()
		                      .anchoredPosition( Vector2.zero )
		                      .sizeDelta( new Vector2( this.rt.rect.width, this.rt.rect.height) )
		                      .setEaseType( GoEaseType.Linear )
		                      .onComplete( ZoomInComplete ) );	
	}

	AbstractGoTween alphaTween, positionTween;
	System.Action zoomCompleteAction;

	public void Debug_ShowComicStrip( int panelNum, PageSide side )
	{
		RectTransform rt = ReaderController.Instance.zoomInPanel;
		
		//Get the rect to use for animations
		Rect r = CalculateComicStripRect( panelNum, side );
		
		//Convert position to screen space
		Vector3 p = new Vector3(r.position.x, r.position.y);
		
		//initial setup
		rt.anchoredPosition3D = p;
		rt.sizeDelta = r.size;
		rt.SetAsLastSibling();

		Color c = Color.red;
		c.a = 0.5f;
		ReaderController.Instance.zoomInPanel.GetComponent<Image>().color = c;

		ReaderController.Instance.zoomInImage.enabled = false;

	}

	Rect CalculateComicStripRect( int panelNum, PageSide side  )
	{
		Rect r = GetRectForPanel( panelNum, side );
		float x = 0; 
		float y = 0;
		float width = 0;
		float height = 0;
		if( panelType == PanelType.Landscape )
		{
			if( this.pageFit == PageFit.Horizontally )
			{
				y = r.y + pageMargin + r.height*0.5f;
				if( side == PageSide.Right )
				{
					x = r.x + 1024f + r.width*0.5f;
				}else{
					x = r.x + r.width*0.5f;
				}
			}else{
				y = r.y + r.height*0.5f;
				if( side == PageSide.Right )
				{
					x = r.x + pageWidth*0.5f + pageMargin + r.width*0.5f;
				}else{
					x = r.x + pageMargin + r.width*0.5f;
				}
			}
			width = r.width;
		}else{
			if( this.pageFit == PageFit.Vertically )
			{
				y = r.y + r.height*0.5f;
				x = r.x*2 + r.width + pageMargin;
				if( pageData[0].side == PageSide.Right )
				{
					x -= pageWidth;
				}
			}else{
				y = r.y + pageMargin + r.height*0.5f;
				x = r.x*2 + r.width;
				if( pageData[0].side == PageSide.Right )
				{
					x -= pageWidth;
				}
			}

			width = (r.width) * 2;
		}
		height = r.height;
		return new Rect( x,y, width, height );
	}
	
	void ZoomInComplete( AbstractGoTween tween )
	{
		StartCoroutine( _ZoomOutComplete() );
	}

	void ZoomOutComplete( AbstractGoTween tween )
	{
		StartCoroutine( _ZoomOutComplete() );
	}

	IEnumerator _ZoomOutComplete()
	{
		yield return new WaitForSeconds( 0.1f );
		
		ReaderController.Instance.zoomInImage.sprite = null;
		
		ReaderController.Instance.zoomInPanel.anchoredPosition = Vector2.zero;
		ReaderController.Instance.zoomInPanel.sizeDelta = new Vector2( 0, 0 );
		
		if( zoomCompleteAction != null )
		{
			zoomCompleteAction();
		}
	}

	int panelToSet = -1;
	int pageToSet = -1;

	//Facade for loading a page with panel
	public void LoadPanel( int pageNum, int panelNum, Action<int> completeCallback = null, bool waitOneFrame = false )
	{
		panelLoadedAction = completeCallback;
		panelToSet = panelNum;
		pageToSet = pageNum;

		if ( waitOneFrame == true ) {
			StartCoroutine( _setPanel( ) );
		} else {
			SetPanelTexture( ); 
		}
	}

	
	IEnumerator _setPanel( )
	{
		//Wait one frame
		yield return null; 
		SetPanelTexture();
	}



	Action<int> panelLoadedAction;

	void SetPanelTexture()
	{
		//Try to get the texture for the page
		Texture2D newTex = ReaderController.Instance.GetTextureForPage( pageToSet );

		//Found the texture, we can trust it
		if( newTex != null )
		{
			pageData[ 0 ] = DataManager.Instance.GetBookData().GetPageData( pageToSet );
			pageTex[ 0 ] = newTex;

			UpdatePageSize();

			//Set the texture and get the correct panel
			OnPanelLoaded( pageToSet );

		}
		else
		{
			//Otherwise load the page and set the panel once it is loaded
			Debug.Log( "Panel not available on loaded page textures. Loading... page " + pageToSet + " panel " + panelToSet );
			LoadPage( pageToSet, OnPanelLoaded );
		}
	}




	void OnPanelLoaded( int pageNum )
	{
		img[0].sprite = GetComicPanelSprite( panelToSet, pageData[0].side );

		if( panelLoadedAction != null )
		{
			panelLoadedAction( pageNum );
		}


	}

	public void LoadPage( int pageNum1, Action<int> callback = null )
	{
		if (Debug.isDebugBuild)
			Debug.Log( this.gameObject.name + ":  LoadPage: pageNum1: " + pageNum1 );

		PanelAlpha = 1;

		OnPageLoaded = callback;

		pageData[ 0 ] = DataManager.Instance.GetBookData().GetPageData( pageNum1 );
		pageData[ 1 ] = null;

		StopCoroutine( "_loadTexture" );
		StartCoroutine( "_loadTexture" );
	}

	public void LoadPage( int pageNum1, int pageNum2, Action<int> callback = null )
	{
		if (Debug.isDebugBuild)
			Debug.Log( this.gameObject.name + ": LoadPage: pageNum1: " + pageNum1 + " , pageNum2: " + pageNum2 );

		PanelAlpha = 1;

		OnPageLoaded = callback;

		if (!AppManager.IsLandscape && ReaderController.Instance.IsArabic)
		{
			pageData [0] = DataManager.Instance.GetBookData ().GetPageData (pageNum2);
			pageData [1] = DataManager.Instance.GetBookData ().GetPageData (pageNum1);
		} else {
			pageData [0] = DataManager.Instance.GetBookData ().GetPageData (pageNum1);
			pageData [1] = DataManager.Instance.GetBookData ().GetPageData (pageNum2);
		}

		//Get the second element to the end of the stack in case swapping is used
		this.img[1].GetComponent<RectTransform>().SetAsLastSibling();

		//make sure we are not swapped
		this._swapped = false;

		StopCoroutine( "_loadTexture" );
		StartCoroutine( "_loadTexture" );
	}
	
	IEnumerator _loadTexture()
	{
		yield return _loadTex( 0 );

		//Check if we need to load the other one and its not the same image
		if( pageData[1] != null && pageData[ 0 ] != null && pageData[0].assetFilename != pageData[1].assetFilename )
		{
			yield return _loadTex( 1 );
		}
		
		UpdateImages();
	}

	IEnumerator _loadTex( int index )
	{
		string filename = this.pageData[ index ].assetFilename;
		string[] parts = filename.Split( '/' );
		string filenameMin = filename;
		if( parts.Length > 0 ) filenameMin = parts[ parts.Length - 1 ];
		this.www[index] = new WWW("file://" + filename);
		
		yield return this.www[index];
		
		if (this.www.Length > index && this.www[ index ] != null)
		{
			if (!string.IsNullOrEmpty(this.www[index].error))
			{
				if (Debug.isDebugBuild)
					Debug.LogError(this.www[index].error);

				pageTex[index] = missingTexturePlaceHolder;

				GameAnalytics.LogPageError(DataManager.Instance.BookName, filenameMin);
			}
			else
			{
				this.pageTex[index] = this.www[index].texture;
			}
			this.www[index].Dispose();
			this.www[index] = null;

		}else{
			if (Debug.isDebugBuild)
				Debug.LogError( this.gameObject.name + ": _loadTex: does not exist: www index: " + index );
		}



	}

	public Texture2D GetTexture( int texIndex = 0 )
	{
		return pageTex[ texIndex ];
	}

	

	void UpdateImages()
	{
		UpdatePageSize();

		//Don't update the images for setting comic strips
		if( panelType != PanelType.Comic )
		{
			if( !ReaderController.Instance.IsComic )
			{
				PopulatePageSide( 0, 0 );
				
				PopulatePageSide( 1, 1 );
			}else{
				PopulatePageSide( 0, 0 );
				PopulatePageSide( 1, 0 );
			}

		}//end non comic panel layout

		if( this.OnPageLoaded != null ) OnPageLoaded( pageData[0].pageNumber );
	}
	
	void PopulatePageSide( int pageIndex, int textureIndex )
	{
		if( pageData[ pageIndex ] == null )
		{
			return;
		}

		if( ReaderController.Instance.IsComic == true )
		{
			if( pageData[ pageIndex ].side == PageSide.Left )
			{
			img[ pageIndex ].sprite = UnityEngine.Sprite.Create( 
		                                                    pageTex[ textureIndex ], 
		                                                    new Rect( 
			                                                        	0, 
			                                                        	0, 
			                                                    		pageTex[ textureIndex ].width*0.5f, 
			                                                    		pageTex[ textureIndex ].height
		                                                    		), 
		                                                new Vector2( 0.5f,0.5f ), 
		                                                100);
			}else if( pageData[ pageIndex ].side == PageSide.Right )
			{
			img[ pageIndex ].sprite = UnityEngine.Sprite.Create( 
			                                                    pageTex[ textureIndex ], 
			                                                    new Rect( 
				                                                        pageTex[ textureIndex ].width*0.5f, 
				                                                        0, 
				                                                   		pageTex[ textureIndex ].width*0.5f, 
				                                                   		pageTex[ textureIndex ].height
			                                                   		), 
			                                                    new Vector2( 0.5f,0.5f ), 
			                                                    100);
			}
		}//end comic check
		else
		{
			img[ pageIndex ].sprite = UnityEngine.Sprite.Create( pageTex[ textureIndex ], new Rect( 0, 0, pageTex[ textureIndex ].width, pageTex[ textureIndex ].height ), new Vector2( 0.5f,0.5f ), 100);
				
		}
		
	}
	
	//Revised region to find the panel within either left or right page
	public KeyValuePair<int,int> GetPanelIndexForPosition( Vector2 pos, Canvas myCanvas )
	{
		KeyValuePair<int,int> p = new KeyValuePair<int,int>( -1, -1 );	//Panel, Page
		
		if( panelType == PanelType.Landscape )
		{
			for( int n = 0; n < pageData.Length; n ++ )
			{
				if( pageData[ n ] == null ) continue;
			
				p = FindPanelInPage( pos, myCanvas, pageData[n] );
				
				if( p.Key >= 0 ) return p;
			
			}
			
		}else{
			//Handle the case where we are not landscape, but not a comic either
			
			p = FindPanelInPage( pos, myCanvas, GetPageData( 0 ) );
		}

		return p;
	}

	KeyValuePair<int,int> FindPanelInPage( Vector2 pos, Canvas myCanvas, PageData pData )
	{
		float rescaledHeight = this.rt.rect.height ;
		float rescaledWidth = this.rt.rect.width ;

		//Check each panels rect and see if the screen pos is in the right response area


		for( int i = 0; i < pData.PanelList.Count; i++ )
		{
			Rect r = pData.PanelList[i];

			//If pageFit vertically, 
			if( this.pageFit == PageFit.Vertically )
			{
				//Get the texture ration to scale with height instead of width



				float tPageRatio = 1;
				if( this.GetPageTextureRatio(out tPageRatio) )
				{
					rescaledWidth = rescaledHeight*tPageRatio;
				}

				float diff = ( this.rt.rect.width - rescaledWidth ) * 0.5f;
				

				float verticalMod = 0;
				float multiplier = 1;
				//Multiple by two and set x offset in portrait mode
				if( panelType == PanelType.Portrait )
				{
					//Get the x offset for the page
					verticalMod = pData.side == PageSide.Left ? 0 : -rescaledWidth;
					multiplier = 2;


				}

				float rWidth = (rescaledWidth)*r.width*multiplier;
				float rHeight = rescaledHeight*r.height;
				float rX = (rescaledWidth*r.x)* multiplier + diff + verticalMod;
				float rY = rescaledHeight-rHeight-(rescaledHeight)*r.y;
				Rect pr = new Rect( rX, rY, rWidth, rHeight );

				//Compare the rect to the mouse position, will need to apply the offset too based on page side
				if( pr.Contains ( pos ) )
				{
					//If so, return the index of the panel
					return new KeyValuePair<int, int>( i, pData.pageNumber );
				}
			}else{
				//Determine the page rect and then do checks

				//Get the texture ration to scale with width instead of height
				float tPageRatio = 1;
				if( this.GetPageTextureRatio(out tPageRatio) )
				{
					rescaledHeight = rescaledWidth/tPageRatio;

				}
				
				float diff = ( this.rt.rect.height - rescaledHeight ) * 0.5f;
				
				float horizonalMod = 0;
				float multiplier = 1;
				//Multiple by two and set x offset in portrait mode
				if( panelType == PanelType.Portrait )
				{
					//Get the x offset for the page
					horizonalMod = pData.side == PageSide.Left ? 0 : -rescaledWidth;
					multiplier = 2;
					
				}
				
				float rWidth = (rescaledWidth)*r.width*multiplier;
				float rHeight = rescaledHeight*r.height;
				float rX = (rescaledWidth*r.x)* multiplier + horizonalMod;
				float rY = rescaledHeight-rHeight-(rescaledHeight)*r.y + diff;
				Rect pr = new Rect( rX, rY, rWidth, rHeight );

				//Compare the rect to the mouse position, will need to apply the offset too based on page side
				if( pr.Contains ( pos ) )
				{
					//If so, return the index of the panel
					return new KeyValuePair<int, int>( i, pData.pageNumber );
				}
			}
		}

		return new KeyValuePair<int, int>( -1, -1 );

	}


	public Vector2 ConvertScreenPointToPanelHotspot( Vector2 screenPoint )
	{
		Rect pr = this.GetPageDataByPageNumber( pageToSet ).PanelList[ this.panelToSet ];

		Vector2 p = screenPoint;

		float cameraX, cameraY;
		float imageRatio = img[0].sprite.rect.width/img[0].sprite.rect.height;

		//Pixel loc + offset toward whole area from 2d view
		float cW = 1 + ( ( (p.x/rt.rect.size.x) ) - 0.5f);
		float cH = 1 - ( (p.y/rt.rect.size.y) ) - 0.5f;

		//Scale for the portrait layout
		float portraitScale = 1;
		if( !AppManager.IsLandscape )
		{
			portraitScale = rt.rect.size.y/rt.rect.size.x + 0.5f;
		}

		//Here we want to see how different the image ratio is from the screen ratio so we know which one we need to do the inverse of to get the correct panel hotspot
		if (GetScreenRatio() < imageRatio)
		{
			//Calculate cameraX and Y to determine mouse within panel
			cameraX = ( cW )*pr.size.x;
			cameraY = ( cH )*pr.size.x*portraitScale;
			
			float imageHeight = rt.rect.size.x;
			float scaledHeight = imageHeight / imageRatio;
			float diffHeight = ( rt.rect.size.y - scaledHeight ) * 0.5f;
			float diffRatio = diffHeight/rt.rect.size.y;
			cameraY -= diffRatio*pr.size.x*portraitScale;

		}else{

			//Calculate cameraX and Y to determine mouse within panel
			cameraX = ( cW )*pr.size.y/portraitScale;
			cameraY = ( cH )*pr.size.y;

			float imageWidth = rt.rect.size.y * imageRatio;
			float diffWidth = ( rt.rect.size.x - imageWidth ) * 0.5f;
			float diffRatio = diffWidth/rt.rect.size.x;
			cameraX -= diffRatio*pr.size.y/portraitScale;
		}

		cameraX = cameraX + pr.position.x - 1;
		cameraY = cameraY + pr.position.y - 1;

		return new Vector2( cameraX, cameraY );
	}


	public Vector2 ConvertHotspotPointForComicStrip( Vector2 pos, PageSide pageSide, Canvas myCanvas )
	{
		Rect pr = this.GetPageDataByPageNumber( pageToSet ).PanelList[ this.panelToSet ];

		//Adjust for pixel uniformity
		//multiply pixes by scalefactor
		float rescaledWidth = this.rt.rect.width * myCanvas.scaleFactor;
		float rescaledHeight = this.rt.rect.height * myCanvas.scaleFactor;
		
		//If the texture fit width, subtract off the difference in height for the diff, convert screen pos to stars
		//If diff is not zero for height, there were black bars on top and bottom
		float tPageHeight = rescaledHeight;
		float tPageWidth = rescaledWidth;
		float diff = 0;
		Vector2 cP = Vector2.zero;
		float imageRatio = img[0].sprite.rect.width/img[0].sprite.rect.height;
		float textureRatio = (float)pageTex[ 0 ].width/(float)pageTex[ 0 ].height;

		//Compare ratios to see where to add black bars and calculate cameraX and Y 
		if( GetScreenRatio() < imageRatio )
		{
			//FIT WIDTH

			//Adjust the pos to be aabsolute
			pos += new Vector2( -pr.position.x, -pr.position.y );
			
			tPageHeight = rescaledWidth / textureRatio;
			float imageHeight = rescaledWidth / imageRatio;
			diff = rescaledHeight - imageHeight;

			cP = Camera.main.ScreenToWorldPoint( new Vector2( ( 1 + pos.x ) * tPageWidth / pr.size.x, ( 1 + pos.y ) * ( tPageHeight / pr.size.x ) + diff * 0.5f ) );
			cP = new Vector2( cP.x, -cP.y );

		}else{
			//FIT HEIGHT

			//Adjust the pos to be aabsolute
			pos += new Vector2( -pr.position.x, -pr.position.y );

			tPageWidth = rescaledHeight * textureRatio;
			float imageWidth = rescaledHeight * imageRatio;
			diff = rescaledWidth - imageWidth;

			cP = Camera.main.ScreenToWorldPoint( new Vector2( ( 1 + pos.x ) * ( tPageWidth / pr.size.y ) + diff * 0.5f, ( 1 + pos.y ) * ( tPageHeight / pr.size.y ) ) );
			cP = new Vector2( cP.x, -cP.y );
		}


		
		return cP;
	}



	public Vector2 ConvertHotspotPointForComic( Vector2 pos, PageSide side, Canvas myCanvas )
	{
		float textureRatio = 1;
		if( GetPageTextureRatio( out textureRatio ) )
		{
			//if -1 is left, 0 is center, and 1 is right and this isn't scaled, we need to add 1 to fill the -1 to 0 area
			rescaledWidth = this.rt.rect.width * myCanvas.scaleFactor;
			rescaledHeight = this.rt.rect.height * myCanvas.scaleFactor;
			tPageHeight = rescaledHeight;
			tPageWidth = rescaledWidth;
			diff = 0;
		}else{
			return (Vector2)Camera.main.ScreenToWorldPoint( new Vector2(cameraX,cameraY) );
		}
		
		if( this.panelType == PanelType.Landscape )
		{
			if( GetScreenRatio() < textureRatio )
			{
				tPageHeight = ( rescaledWidth / textureRatio );
				
				diff = rescaledHeight - tPageHeight;
				
				cameraX = (1 + pos.x)*tPageWidth;
				cameraY = (1 - (1 + pos.y))*tPageHeight + diff*0.5f;
				
			}else{
				tPageWidth =  rescaledHeight * ( textureRatio );
				
				diff = rescaledWidth - tPageWidth;
				
				cameraX = (1 + pos.x)*tPageWidth + diff*0.5f;
				cameraY = (1 - (1 + pos.y))*tPageHeight;
				
			}
		}else{
			if( GetScreenRatio() > textureRatio )
			{
				tPageWidth =  rescaledHeight * textureRatio;

				diff = rescaledWidth - tPageWidth;
				
				if( GetPageData( 0 ).side == PageSide.Left )
				{
					cameraX = (1 + pos.x)*tPageWidth*2 + diff*0.5f;
					cameraY = (1 - (1 + pos.y))*tPageHeight;
				}else{
					cameraX = (1 + pos.x)*tPageWidth*2 + diff*0.5f - tPageWidth;
					cameraY = (1 - (1 + pos.y))*tPageHeight;
				}//end right check
			}else{
				
				
				tPageHeight =  rescaledWidth / textureRatio;
				
				diff = rescaledHeight - tPageHeight;
				
				if( GetPageData( 0 ).side == PageSide.Left )
				{
					cameraX = (1 + pos.x)*tPageWidth*2;
					cameraY = (1 - (1 + pos.y))*tPageHeight + diff*0.5f;
				}else{
					cameraX = (1 + pos.x)*tPageWidth*2 - tPageWidth;
					cameraY = (1 - (1 + pos.y))*tPageHeight + diff*0.5f;
				}
				
			}
		}
		
		return (Vector2)Camera.main.ScreenToWorldPoint( new Vector2(cameraX,cameraY) ); 
	}

	public Vector2 ConvertHotspotPointForPictureBook( Vector2 pos, PageSide side, Canvas myCanvas )
	{
		float pageX = Screen.width * 0.25f;

		if( panelType == PanelType.Landscape )
		{
			//page x offset
			pageX = side == PageSide.Left ? 0 : Screen.width*0.5f;
		}

		float posX = 0, posY = 0, diff = 0;

		RectTransform p = this.rt.parent.GetComponent<RectTransform>();
		float rescaledWidth = p.rect.width * myCanvas.scaleFactor;
		float rescaledHeight = p.rect.height * myCanvas.scaleFactor;
		
		float tWidth = rescaledWidth;
		float tHeight = rescaledHeight;
		float tRatio = 1;
		bool valid = this.GetPageTextureRatio( out tRatio ); 

		if( panelType == PanelType.Landscape )
		{
			if( this.pageFit == PageFit.Horizontally )
			{
				if( valid == true ) tHeight = rescaledWidth/tRatio;
				diff = rescaledHeight - tHeight;

				posX = pos.x*(rescaledWidth)*0.5f + (pageX); //If on left in landsccape mode, add no extra space, if on right page, add extra space
				posY = (1f-pos.y)*(tHeight) + diff*0.5f; 
			}else{
				if( valid == true ) tWidth = rescaledHeight*tRatio;
				diff = rescaledWidth - tWidth;

				if( side == PageSide.Left )
				{
					posX = diff*0.5f + pos.x*(tWidth*0.5f); //If on left in landsccape mode, add no extra space, if on right page, add extra space
				}else{
					posX = (pageX) + pos.x*(tWidth*0.5f); //If on left in landsccape mode, add no extra space, if on right page, add extra space
				}
				posY = (1f - pos.y)*(rescaledHeight); 
			}
		}else{
			//Handle the case where we are not landscape, but not a comic either

			if( this.pageFit == PageFit.Vertically )
			{
				if( valid == true ) tWidth = rescaledHeight*tRatio;

				diff = rescaledWidth - tWidth;


				posX = diff*0.5f + pos.x*(tWidth); //Nothing to do with sides cuz we are fitting vertically (not spread mode)
				posY = (1f-pos.y)*(rescaledHeight); 
			}else{


				if( valid == true ) tHeight = rescaledWidth/tRatio;
				diff = rescaledHeight - tHeight;

				posX = pos.x*(rescaledWidth); //Fit horizontally, so multiple by width
				posY = (1f - pos.y)*(tHeight) + diff*0.5f; 
			}
		}
		
		return (Vector2)Camera.main.ScreenToWorldPoint( new Vector2( posX, posY ) ); 
	}







	public Vector2 ConvertScreenPointToPageHotspot( Vector2 screenPoint )
	{
		Vector2 p = screenPoint;

		float cameraX;
		float cameraY = 0;

		if (DataManager.Instance.GetBookData().bookType == BookType.PictureBook)
		{
			if( this.panelType == PanelType.Landscape )
			{
				cameraX = 1 + p.x/(this.pageWidth*0.5f);
				cameraY = (0.5f - p.y/this.pageHeight);
			}else{
				cameraX = 0.5f + p.x/this.pageWidth;
				cameraY = (0.5f - p.y/this.pageHeight);
			}
		}else if( panelType == PanelType.Landscape )
		{
			cameraX = ( p.x - 1 )/( pageWidth ) - 0.5f;
			cameraY = ( 1 - p.y )/( pageHeight ) - 0.5f;
		}else{
			if( GetPageData(0).side == PageSide.Left )
			{
				cameraX = ( p.x - 1 )/( pageWidth*2 ) - 0.75f;
				cameraY = ( 1 - p.y )/( pageHeight ) - 0.5f;
			}else{

				cameraX = ( p.x - 1 )/( pageWidth*2 ) - 0.25f;
				cameraY = ( 1 - p.y )/( pageHeight ) - 0.5f;
			}//end right/left check

		}//end landscape check

		return new Vector2( cameraX, cameraY );
	}


	public float GetScreenRatio()
	{
		return (float)Screen.width/(float)Screen.height;
	}



	//UTILITIES

	Rect GetRectForPanel( int panelNum, PageSide pageSide = PageSide.Left )
	{
		Rect r = new Rect();
		float x = 0;
		PageData pd = GetPageDataForSide( pageSide );
		if( pageSide == PageSide.Right )
		{
			if( panelNum >= pd.PanelList.Count && Debug.isDebugBuild ) Debug.LogError("Cant find right " + panelNum + " " + pd.PanelList.Count);
			r = pd.PanelList[ panelNum ];
			if( AppManager.IsLandscape ) x = 0.5f;
		}else{
			if( panelNum >= pd.PanelList.Count && Debug.isDebugBuild ) Debug.LogError("Cant find left " + panelNum + " " + pd.PanelList.Count);
			r = pd.PanelList[ panelNum ];
			x = 0;
		}

		//Lets convert to page space since these are relative
		float width = pageWidth*r.width;
		float height = pageHeight*r.height;
		float dx = pageWidth*(r.x - x);
		float dy = pageHeight*(1 - (r.y+ r.height));
		
		return new Rect( dx, dy, width, height );
	}

	Sprite GetComicPanelSprite( int panelNum, PageSide side = PageSide.Left )
	{
		Rect r = GetPageDataForSide( side ).PanelList[ panelNum ];
		
		float scaledHeight = pageTex[ 0 ].width / 1.33333f;
		float diff = ( scaledHeight - pageTex[ 0 ].height )*0.5f;
		
		float width = pageTex[ 0 ].width*r.width;
		float height = scaledHeight*r.height;
		float dx = pageTex[ 0 ].width*r.x;
		float dy = scaledHeight*( 1 - r.y ) - diff - height;
		
		//Handle case where it is outside of page bounds
		if( dx+width > pageTex[ 0 ].width )
		{
			if (Debug.isDebugBuild)
				Debug.LogWarning( "Panel " + panelNum + " on page " + GetPageData( 0 ).pageNumber + " doesnt fit on width" );
			width = ( pageTex[ 0 ].width - dx );
		}
		if( dy+height > pageTex[ 0 ].height )
		{
			if (Debug.isDebugBuild)
				Debug.LogWarning( "Panel " + panelNum + " on page " + GetPageData( 0 ).pageNumber + " doesnt fit on height" );
			height = ( pageTex[ 0 ].height - dy );
		}
		
		Rect newR = new Rect( dx, dy, width, height );

		return Sprite.Create( pageTex[0], newR, Vector2.zero, 100);
	}

	
}
