// Tells the main page the window height, at the start and after each resize.
window.ResizeHelper = {
    registerResizeCallback: function (dotNetRef) {
        window.addEventListener('resize', function () {
            dotNetRef.invokeMethodAsync('OnBrowserResize', window.innerHeight);
        });
    },
    getWindowHeight: function () {
        return window.innerHeight;
    }
};
