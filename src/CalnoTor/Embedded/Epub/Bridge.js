// The chapter page's way to the reader (005 MyWebViewClient): the page navigates to highlight://<id> and
// activepages://<labels>, which the web view client catches and hands on.

// A highlight was tapped: the reader opens its edit panel.
function callHighlightURL(highlight) {
    if (highlight)
        window.location.href = "highlight://" + highlight.id;
}

// The pages on screen, as labels separated by commas.
function callActivePagesURL(labels) {
    window.location.href = "activepages://" + encodeURIComponent(labels.join(","));
}

// What the reader's highlighter script uses beyond rangy's highlighter: a new highlight as the JSON the app stores
// (id, text, start, end) and removing the highlights of an id. Added at load, once rangy (loaded after this) is there.
window.addEventListener("load", function () {
    rangy.init();
    var highlighterPrototype = Object.getPrototypeOf(rangy.createHighlighter());
    var highlightSelection = highlighterPrototype.highlightSelection;
    highlighterPrototype.highlightSelection = function () {
        var highlights = highlightSelection.apply(this, arguments);
        highlights.forEach(function (highlight) {
            highlight.toJson = function () {
                return JSON.stringify({
                    id: String(this.id),
                    text: this.getText(),
                    start: String(this.characterRange.start),
                    end: String(this.characterRange.end)
                });
            };
        });
        return highlights;
    };
    highlighterPrototype.deleteHighlightsWithId = function (id) {
        this.removeHighlights(this.highlights.filter(function (highlight) {
            return String(highlight.id) === String(id);
        }));
    };
});
